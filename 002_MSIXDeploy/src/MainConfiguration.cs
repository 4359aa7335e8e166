/*
 * Loads and stores the tool's settings as values under a per-user registry key: source folder,
 * source depth limit, replacement URI, and the signature-check and crash-dump switches.
 * ReadFromRegistry keeps a property's current value when its key or value is missing, and resets
 * some properties when a stored value fails to convert. SaveToRegistry creates the keys when
 * needed and writes all five values. Booleans are written as text and parsed back with
 * Convert.ToBoolean.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace MSIXDeploy
{
    /// <summary>
    /// Tool settings kept under HKCU\Software, in the key named by sLorroTia and its subkey named
    /// by sProduct.
    /// </summary>
    public class MainConfiguration
    {
        /// <summary>
        /// Registry key and value names. Renaming any of them leaves previously saved settings
        /// unread.
        /// </summary>
        private static string sLorroTia = @"LorroTia";
        private static string sProduct = @"CydaVik";
        private static string sSourceFolder = @"SourceFolder";
        private static string sSourceLevels = @"SourceLevels";
        private static string sReplacementUri = @"ReplacementUri";
        private static string sSkipSignatureChecks = @"SkipSignatureChecks";
        private static string sEnableCrashDumps = @"EnableCrashDumps";


        /// <summary>
        /// Starts at 0; only non-negative stored values replace it.
        /// </summary>
        public int LimitSourceLevels { get; set; }
        public string SourceFolder { get; set; } = "";
        public string ReplacementUri { get; set; } = "";
        /// <summary>
        /// Starts true, but a stored value that fails to convert sets it to false.
        /// </summary>
        public bool SkipSignatureChecks { get; set; } = true;

        public bool EnableDumpLogs { get; set; } = false;

        public void ReadFromRegistry()
        {
            try
            {
                var HKCU = Microsoft.Win32.Registry.CurrentUser;
                using Microsoft.Win32.RegistryKey softkey = HKCU.OpenSubKey(@"Software");
                using Microsoft.Win32.RegistryKey regisKey = softkey.OpenSubKey(sLorroTia, false);
                if (regisKey != null)
                {
                    using Microsoft.Win32.RegistryKey prodKey = regisKey.OpenSubKey(sProduct, false);
                    if (prodKey != null)
                    {
                        try
                        {
                            // Passing the current value as GetValue's default keeps it when the
                            // value is absent. A conversion failure clears it to an empty string.
                            SourceFolder = Convert.ToString(prodKey.GetValue(sSourceFolder, SourceFolder));
                        }
                        catch
                        {
                            SourceFolder = "";
                        }

                        try
                        {
                            // Each value has its own try, so one bad entry cannot stop the rest
                            // being read. A negative stored number such as -1 leaves
                            // LimitSourceLevels unchanged, and an unconvertible one is ignored.
                            int sourceLevels = Convert.ToInt32(prodKey.GetValue(sSourceLevels, LimitSourceLevels));
                            if (sourceLevels >= 0)
                                LimitSourceLevels = sourceLevels;
                        }
                        catch
                        {
                        }

                        try
                        {
                            ReplacementUri = Convert.ToString(prodKey.GetValue(sReplacementUri, ReplacementUri));
                        }
                        catch
                        {
                            ReplacementUri = "";
                        }

                        try
                        {
                            // SaveToRegistry writes "True" or "False", which Convert.ToBoolean
                            // parses back. Other text throws, and the switch then falls back to
                            // false.
                            SkipSignatureChecks = Convert.ToBoolean(prodKey.GetValue(sSkipSignatureChecks, SkipSignatureChecks));
                        }
                        catch
                        {
                            SkipSignatureChecks = false;
                        }

                        try
                        {
                            EnableDumpLogs = Convert.ToBoolean(prodKey.GetValue(sEnableCrashDumps, EnableDumpLogs));
                        }
                        catch
                        {
                            EnableDumpLogs = false;
                        }
                        

                    }

                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-value tries are shown in a message box rather than
                // thrown. Properties read before the failure keep their new values.
                MessageBox.Show(ex.Message, "An unexpected exception occurred in Reading the tool configuration Registry");
            }
        }

        public void SaveToRegistry()
        {
            // Any exception while saving is swallowed, so the caller gets no sign that a save
            // failed.
            try
            {
                var HKCU = Microsoft.Win32.Registry.CurrentUser;
                using Microsoft.Win32.RegistryKey softkey = HKCU.OpenSubKey(@"Software", true);
                Microsoft.Win32.RegistryKey regisKey = softkey.OpenSubKey(sLorroTia, true);
                if (regisKey == null)
                { regisKey = softkey.CreateSubKey(sLorroTia, true); }
                if (regisKey != null)
                {
                    Microsoft.Win32.RegistryKey prodKey = regisKey.OpenSubKey(sProduct, true);
                    if (prodKey == null)
                    { prodKey = regisKey.CreateSubKey(sProduct, true); }

                    if (prodKey != null)
                    {
                        // LimitSourceLevels is stored as a number and the two switches as their
                        // ToString text. The other two values are stored as strings.
                        prodKey.SetValue(sSourceFolder, SourceFolder);
                        prodKey.SetValue(sSourceLevels, LimitSourceLevels);
                        prodKey.SetValue(sReplacementUri, ReplacementUri);
                        prodKey.SetValue(sSkipSignatureChecks, SkipSignatureChecks.ToString());
                        prodKey.SetValue(sEnableCrashDumps, EnableDumpLogs.ToString());
                        // These keys are closed explicitly rather than through using declarations.
                        prodKey.Close();

                    }
                    regisKey.Close();
                }
            }
            catch
            {
            }
        }
    }
}
