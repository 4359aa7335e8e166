/*
 * Holds four plain properties for one app entry: executable path, display name, app ID and a
 * service flag.
 */
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;

namespace MSIXDeploy
{
    public class ManApp
    {
        public string ExecutablePath { get; set; }
        public string DisplayName { get; set; }
        public string AppID { get; set; }
        public bool IsService { get; set; }
    }
}
