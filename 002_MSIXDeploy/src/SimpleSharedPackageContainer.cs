using System.Collections.Generic;

namespace MSIXDeploy
{
    /// <summary>
    /// One installed shared package container: its id, name and package families in priority order.
    /// </summary>
    public class SimpleSharedPackageContainer
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> PackageFamilyNames { get; set; } = new List<string>();
    }
}
