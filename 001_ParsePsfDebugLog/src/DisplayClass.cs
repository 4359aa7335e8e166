/*
 * Groups log entries into one ProcessLines per PID and marks search hits across them. AddEntry
 * routes each entry to the ProcessLines with its PID and creates one the first time a PID is seen.
 * SearchFor first clears every earlier mark through ClearSearch, then asks each EventLines group
 * to match and marks its process as well. The three brushes are read from application resources
 * when the object is built, so an application with those resources must already be running.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    internal class DisplayClass
    {
        public List<ProcessLines> ProcessLinesList { get; internal set; } = new List<ProcessLines>();

        public int ShowingSearchAt = 0;
        public string RememberedSearch = "";
        /// <summary>
        /// These brushes are handed to every ProcessLines this class creates, so all processes
        /// share the same brush objects.
        /// </summary>
        readonly SolidColorBrush YellowBrush = System.Windows.Application.Current.Resources["YellowBrush"] as SolidColorBrush;
        readonly SolidColorBrush BlueishBrush = System.Windows.Application.Current.Resources["BlueishBrush"] as SolidColorBrush;
        readonly SolidColorBrush TransparentBrush = System.Windows.Application.Current.Resources["TransBrush"] as SolidColorBrush;

        internal void Clear()
        {
            ProcessLinesList.Clear();
            ShowingSearchAt = 0;
            RememberedSearch = "";
        }
        internal void AddEntry(LineEntry entry)
        {
            // The lookup is a linear scan by PID. The first process with an equal PID wins, so
            // AddEntry never adds a second ProcessLines for a PID it has already seen.
            ProcessLines pl = FindMatchingProcess(entry);
            if (pl != null)
            {
                pl.AddEvent(entry);
            }
            else
            {
                pl = new ProcessLines(entry.PID, YellowBrush, BlueishBrush, TransparentBrush);
                pl.AddEvent(entry);
                ProcessLinesList.Add(pl);
            }
        }

        internal ProcessLines? FindMatchingProcess(LineEntry entry)
        {
            foreach (ProcessLines procLines in ProcessLinesList)
            {
                if (entry.PID == procLines.PID)
                    return procLines;
            }
            return null;
        }
        internal void ClearSearch()
        {
            foreach (ProcessLines procLines in ProcessLinesList)
            {
                procLines.ClearHighlightForSearch();
            }
            ShowingSearchAt = 0;
            RememberedSearch = "";
        }
        internal void SearchFor(string searchString, BackgroundWorker worker)
        {
            ClearSearch();
            int on = 0;
            // Progress is reported every 25 groups, or every fiftieth of the total when there are
            // more than 1000. With 5000 groups the step is 100, so reports come at 0, 100, 200 and
            // so on.
            int frequency = 25;
            int total = 0;
            foreach (ProcessLines procLines in ProcessLinesList)
            {
                // The total counts EventLines groups, not single entries, which matches how on
                // advances below.
                total += procLines.GetEventLinesCount;
            }
            if (total > 1000)
                frequency = total / 50;
            foreach (ProcessLines process in ProcessLinesList)
            {
                foreach (EventLines evLines in process.EventLinesList)
                {
                    if (evLines.SearchFor(searchString))
                    {
                        evLines.HighlightForSearch = true;
                        process.HighlightForSearch = true;
                    }
                    // With a null worker nothing is reported, so the search can also run without a
                    // background worker.
                    if (worker != null)
                    {
                        if ((on % frequency) == 0)
                        {
                            // on*100 is divided as integers, so the percentage is truncated.
                            // With 37 of 200 done, it reports 18.
                            worker.ReportProgress(on * 100 / total);
                        }
                    }
                    on++;
                }
            }
        }
    }
}
