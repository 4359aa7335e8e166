/*
 * Holds integer counters for package categories and turns them into a one-line summary.
 * GetStatString reports each counter as a percentage of TotalPkgs, and Clear sets all twelve
 * counters, TotalPkgs included, back to zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Management.Automation;
using System.Windows.Threading;
using System.Security.RightsManagement;

namespace MSIXDeploy.UserControls
{
    public class UncStatsCount
    {
        public int PsfLaunchers { get; set; }
        public int PsfFtaComs { get; set; }
        public int PsfFrfFixups { get; set; }
        public int PsfMfrFixups { get; set; }
        public int PsfRegLegs { get; set; }
        public int PsfDynDlls { get; set; }
        public int PsfEnvVars { get; set; }
        public int Ilvs { get; set; }
        public int WebView2s { get; set; }
        public int Services { get; set; }
        public int UnVirtualizeds { get; set; }
        /// <summary>
        /// Every percentage in GetStatString divides by this value, and nothing checks the other
        /// counters against it, so a counter larger than TotalPkgs gives a figure above 100%.
        /// </summary>
        public int TotalPkgs { get; set; }
        public void Clear()
        {
            PsfLaunchers = 0;
            PsfFtaComs = 0;
            PsfFrfFixups = 0;
            PsfMfrFixups = 0;
            PsfRegLegs = 0;
            PsfDynDlls = 0;
            PsfEnvVars = 0;
            Ilvs = 0;
            WebView2s = 0;
            Services = 0;
            UnVirtualizeds = 0;
            TotalPkgs = 0;
        }

        public string GetStatString()
        {
            // A total of zero or less returns an empty string, which also keeps the divisions
            // below from throwing DivideByZeroException.
            if( TotalPkgs > 0 )
            {
                // Multiplying by 100 before integer division gives whole, truncated percentages,
                // for example 2 of 3 packages is 200 / 3 = 66%.
                return "Stats: "
                + "X=" + (100 * PsfFtaComs / TotalPkgs).ToString() + "% "
                + "L=" + (100 * PsfLaunchers / TotalPkgs).ToString() + "% "
                + "F=" + (100 * PsfFrfFixups / TotalPkgs).ToString() + "% "
                + "M=" + (100 * PsfMfrFixups / TotalPkgs).ToString() + "% "
                + "D=" + (100 * PsfDynDlls / TotalPkgs).ToString() + "% "
                + "R=" + (100 * PsfRegLegs / TotalPkgs).ToString() + "% "
                + "E=" + (100 * PsfEnvVars / TotalPkgs).ToString() + "% "
                + "I=" + (100 * Ilvs / TotalPkgs).ToString() + "% "
                + "U=" + (100 * UnVirtualizeds / TotalPkgs).ToString() + "% "
                + "W=" + (100 * WebView2s / TotalPkgs).ToString() + "% "
                + "S=" + (100 * Services / TotalPkgs).ToString() + "% ";
            }
            else
                return "";
        }
    }

}
