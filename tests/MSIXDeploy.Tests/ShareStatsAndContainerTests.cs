/*
 * Checks two data sources. The first is the UncStatsCount totals, filled by reading share packages
 * with a stats object. The second is the list of installed shared package containers that
 * StateRepositoryIF reads from a SQLite repository file. The repository test writes its own
 * database at the path the reader opens, first with tables and rows, then with no tables.
 */
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using MSIXDeploy.Sql;
using MSIXDeploy.UserControls;
using Xunit;

namespace MSIXDeploy.Tests
{
    public class ShareStatsAndContainerTests
    {
        [Fact]
        public void Stats_CountWhatEachSharePackageHolds()
        {
            string share = Directory.CreateTempSubdirectory().FullName;
            // The service extension sits under Application and the virtualization one at package
            // level; both are found because the reader walks every element of the manifest.
            string psfManifest = SharePackageTests.Manifest("Contoso.Psf",
                "<Applications><Application Id=\"App\"><Extensions><Extension Category=\"windows.service\" /></Extensions></Application></Applications>"
                + "<Extensions><Extension Category=\"windows.installedLocationVirtualization\" /></Extensions>"
                + "<Capabilities><Capability Name=\"unvirtualizedResources\" /></Capabilities>");
            string config = "{\"processes\":[{\"fixups\":[{\"dll\":\"FileRedirectionFixup64.dll\"},{\"dll\":\"RegLegacyFixups.dll\"}]}]}";
            // This package holds every feature that is counted except dynamic DLL and environment
            // variable fixups; other.msix adds only an MFR fixup, and plain.msix adds nothing.
            SharePackageTests.WriteZip(share, "psf.msix", ("AppxManifest.xml", psfManifest), ("PsfLauncher64.exe", "x"), ("PsfFtaCom64.exe", "x"), ("config.json", config), ("WebView2Loader.dll", "x"));
            SharePackageTests.WriteZip(share, "plain.msix", ("AppxManifest.xml", SharePackageTests.Manifest("Contoso.Plain")));
            SharePackageTests.WriteZip(share, "other.msix", ("AppxManifest.xml", SharePackageTests.Manifest("Contoso.Other")), ("config.json", "{\"dll\":\"MFRFixup.dll\"}"));

            UncStatsCount stats = new UncStatsCount();
            foreach (FileInfo package in new DirectoryInfo(share).GetFiles())
            {
                new UncPackageItem(package, share, stats);
            }

            // Each nonzero count is one package out of three, shown as 33%; the two zeros are the
            // fixups that no package names.
            Assert.Equal("Stats: X=33% L=33% F=33% M=33% D=0% R=33% E=0% I=33% U=33% W=33% S=33% ", stats.GetStatString());
            stats.Clear();
            Assert.Equal("", stats.GetStatString());
        }

        private static void CreateRepository(bool withTables)
        {
            // On Linux the fixed Windows path of the repository is a plain file name here.
            string file = "C:\\ProgramData\\Microsoft\\Windows\\AppRepository\\StateRepository-Machine.srd";
            // Pooled connections from an earlier call may still hold the file, so they are cleared
            // before it is deleted; File.Delete does nothing when the file is absent.
            SqliteConnection.ClearAllPools();
            File.Delete(file);
            using SqliteConnection connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            if (!withTables) return;
            SqliteCommand command = connection.CreateCommand();
            // Family rows are stored out of Index order, and one points to container 3, which does
            // not exist; Index is quoted because it is an SQL keyword.
            command.CommandText =
                "CREATE TABLE SharedPackageContainer (_SharedPackageContainerID INTEGER, Id TEXT, Name TEXT, User INTEGER);"
                + "CREATE TABLE SharedPackageContainerPackageFamily (_SharedPackageContainerPackageFamilyID INTEGER, SharedPackageContainer INTEGER, PackageFamilyName TEXT, \"Index\" INTEGER);"
                + "INSERT INTO SharedPackageContainer VALUES (1, '{id-1}', 'Tools', 5), (2, '{id-2}', 'Empty', 5);"
                + "INSERT INTO SharedPackageContainerPackageFamily VALUES (10, 1, 'B_2', 1), (11, 1, 'A_1', 0), (12, 3, 'Orphan_9', 0);";
            command.ExecuteNonQuery();
        }

        [Fact]
        public void InstalledContainers_ReadFromTheRepository_OrMissingTables()
        {
            CreateRepository(true);
            var containers = new StateRepositoryIF().GetSpcData();

            Assert.Equal(new[] { "Tools", "Empty" }, containers.Select(c => c.Name));
            Assert.Equal("{id-1}", containers[0].Id);
            Assert.Equal(new[] { "A_1", "B_2" }, containers[0].SpcPackageSqlDataList.OrderBy(f => f.Index).Select(f => f.PackageFamilyName));
            // The orphan row joins no container, and Empty gets an empty list rather than null.
            Assert.Empty(containers[1].SpcPackageSqlDataList);

            CreateRepository(false);
            // A database without the tables yields an empty list instead of an error.
            Assert.Empty(new StateRepositoryIF().GetSpcData());
        }
    }
}
