namespace MSIXDeploy
{
    /// <summary>
    /// One .appinstaller file on the share, or a new one not yet saved (no FullFilePath).
    /// </summary>
    public class UncAppInstallerItem
    {
        public string FullFilePath { get; set; }
        public AppInstaller.AppInstaller appInstaller { get; set; }
    }
}
