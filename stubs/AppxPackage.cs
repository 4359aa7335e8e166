// Stand-in for the AppxPackage type of the Windows Appx PowerShell module, which no package
// registry serves. It holds only the members this program reads, so the wrappers that take one
// (DeployedPackagePsItem, DeployedPackageItem, InstalledPackageItem) compile; on Windows the
// program lists installed packages through PackageManager instead.
namespace Microsoft.Windows.Appx.PackageManager.Commands
{
    public enum PackageStatus
    {
        Ok
    }

    public class AppxPackage
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string PackageFullName { get; set; }
        public string PackageFamilyName { get; set; }
        public string InstallLocation { get; set; }
        public global::Windows.System.ProcessorArchitecture Architecture { get; set; }
        public PackageStatus Status { get; set; }
        public bool IsFramework { get; set; }
        public bool IsResourcePackage { get; set; }
        public bool NonRemovable { get; set; }
        public AppxPackage[] Dependencies { get; set; } = new AppxPackage[0];
    }
}
