/*
 * Holds the process list a view shows, along with the index and text of a remembered search, and
 * runs searches and clears over that list. RegisterList stores the caller's list itself, so the
 * view and its owner share the same objects.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    class DisplayClass3
    {
        public List<Class3_Process> Class3_ProcessList { get; internal set; } = new List<Class3_Process>();
        
        public int ShowingSearchAt = 0;
        public string RememberedSearch = "";

        /// <summary>
        /// Read from the application resources when the object is constructed, so
        /// Application.Current must already exist; a missing key or another type gives null.
        /// </summary>
        private SolidColorBrush YellowBrush = Application.Current.Resources["YellowBrush"] as SolidColorBrush;
        private SolidColorBrush BlueishBrush = Application.Current.Resources["BlueishBrush"] as SolidColorBrush;
        private SolidColorBrush TransparentBrush = Application.Current.Resources["TransBrush"] as SolidColorBrush;

        internal DisplayClass3()
        {

        }

        internal void Clear()
        {
            // Empties the list object itself, so after RegisterList this also empties the list
            // that was passed in.
            Class3_ProcessList.Clear();
            ShowingSearchAt = 0;
            RememberedSearch = "";
        }

        internal void RegisterList(List<Class3_Process> class3_ProcessList)
        {
            this.Class3_ProcessList = class3_ProcessList;
        }

        /// <summary>
        /// Finds the process in this list with the same id as an entry taken from another list, or
        /// returns null.
        /// </summary>
        internal Class3_Process FindMatchingProcess(Class3_Process entry)
        {
            foreach (Class3_Process process in Class3_ProcessList)
            {
                if (entry.ProcessId == process.ProcessId) return process;
            }
            return null;
        }

        internal void ClearSearch3()
        {
            foreach (Class3_Process process in Class3_ProcessList)
            {
                process.ClearHighlights();
            }
            ShowingSearchAt = 0;
            RememberedSearch = "";
        }

        /// <summary>
        /// Follows the same steps as the log file search: highlights are cleared first, and
        /// frequency is 25, or a fiftieth of an incident total above 1000.
        /// </summary>
        internal void SearchFor3(string searchString, BackgroundWorker worker)
        {
            ClearSearch3();

            // Find total number of lines
            int on = 0;
            int frequency = 25; // Update progress every 5 or 10... or 25? 5 to 50 are barely human distinquishable.
            int lineCount = 0;
            foreach (Class3_Process process in Class3_ProcessList)
            {
                lineCount += process.GetLineCount();
            }
            if (lineCount > 1000)
            {
                frequency = lineCount / 50; // % complete steps of 2%
            }

            foreach (Class3_Process process in Class3_ProcessList)
            {
                process.SearchFor3(searchString, worker, ref on, frequency);
            }
        }
    }
}
