/*
 * Groups the log entries of one process that share an instance number, and answers whether the
 * group matches a search. The first entry fixes PID, Instance and Intercept, the first word of its
 * detail. Later entries are appended in arrival order, so the first and last values come from the
 * first and last entries added. Highlight state lives on both the group and each entry, and the
 * getter combines them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    public class EventLines
    {
        public int PID { get; internal set; }
        public int Instance { get; internal set; }
        public List<LineEntry> EventList { get; internal set; } = new List<LineEntry>();
        public string? Intercept { get; internal set; } = null;
        bool _HighlightForSearch = false;
        /// <summary>
        /// Reads true if the group flag or any entry's flag is set. Setting false clears every
        /// entry too, while setting true changes only the group flag.
        /// </summary>
        public bool HighlightForSearch
        {
            get
            {
                if (_HighlightForSearch)
                    return true;
                else
                {
                    foreach (LineEntry le in EventList)
                    {
                        if (le.HighlightForSearch)
                            return true;
                    }
                    return false;
                }
            }
            set
            {
                _HighlightForSearch = value;
                if (value == false)
                {
                    foreach (LineEntry entry in EventList)
                    {
                        entry.HighlightForSearch = false;
                    }
                }
            }
        }
        /// <summary>
        /// This and the other first and last properties return 0 or an empty string when the list
        /// is empty.
        /// </summary>
        public int FirstIndex
        {
            get
            {
                if (EventList.Count > 0)
                {
                    return EventList[0].Index;
                }
                return 0;
            }
        }
        public int LastIndex
        {
            get
            {
                if (EventList.Count > 0)
                {
                    return EventList[EventList.Count - 1].Index;
                }
                return 0;
            }
        }
        public string GetIndexRange
        {
            get
            {
                // Entries with indexes 5, 7 and 9 give "5 - 9", and a single entry gives just "5".
                if (EventList.Count > 0)
                {
                    if (EventList.Count > 1)
                        return EventList[0].Index.ToString() + " - " + EventList[EventList.Count - 1].Index.ToString();
                    else
                        return EventList[0].Index.ToString();
                }
                return "";
            }
        }
        public double FirstTimestamp
        {
            get
            {
                if (EventList.Count > 0)
                {
                    return EventList[0].Timestamp;
                }
                return 0;
            }
        }
        public double LastTimestamp
        {
            get
            {
                if (EventList.Count > 0)
                {
                    return EventList[EventList.Count - 1].Timestamp;
                }
                return 0;
            }
        }
        public string GetTimeRange
        {
            get
            {
                return FirstTimestamp.ToString() + " to " + LastTimestamp.ToString();
            }
        }
        public string FirstDetail
        {
            get
            {
                if (EventList.Count > 0)
                {
                    return EventList[0].Detail;
                }
                return "";
            }
        }
        public string LastDetail
        {
            get
            {
                if (EventList.Count > 0)
                {
                    return EventList[EventList.Count - 1].Detail;
                }
                return "";
            }
        }
        public string GetPidAsString
        {
            get
            {
                return PID.ToString();
            }
        }

        public SolidColorBrush GetSearchBackground
        {
            get
            {
                if (HighlightForSearch)
                {
                    return YellowBrush;
                }
                // Without a hit no brush is returned, so the display receives null here rather
                // than a transparent brush.
                return null;
            }
        }
        SolidColorBrush YellowBrush;
        internal EventLines(LineEntry entry, SolidColorBrush yellowBrush)
        {
            PID = entry.PID;
            Instance = entry.Instance;
            YellowBrush = yellowBrush;

            if (entry.Detail != null)
            {
                // The detail is split at most once on a space or tab, so "OpenFile C:\x" gives the
                // Intercept "OpenFile".
                char[] delimitors = [' ', '\t'];
                string[] split = entry.Detail.Split(delimitors, 2, StringSplitOptions.RemoveEmptyEntries);
                Intercept = split.Length > 0 ? split[0] : "";
            }
            else
            {
                // A null Detail is replaced with an empty string, here and in Add, so later
                // searches can call Contains on it.
                entry.Detail = "";
                Intercept = "";
            }
            EventList.Add(entry);
        }
        internal void Add(LineEntry entry)
        {
            if (entry.Detail == null)
                entry.Detail = "";
            EventList.Add(entry);
        }
        /// <summary>
        /// All checks here are case-sensitive substring tests, so "12" matches PID 3120. A match on
        /// the group's PID, Instance or Intercept returns true without marking any entry.
        /// </summary>
        internal bool SearchFor(string searchString)
        {
            if (PID.ToString().Contains(searchString))
                return true;
            else if (Instance.ToString().Contains(searchString))
                return true;
            else if (Intercept.Contains(searchString))
                return true;
            else
            {
                // Entries are scanned in order and the scan stops at the first hit, so later
                // entries that would also match stay unmarked.
                foreach (LineEntry entry in EventList)
                {
                    // A hit in the detail or the PID marks the entry itself, while a hit only in
                    // the raw line marks the whole group instead.
                    if (entry.Detail.Contains(searchString))
                    {
                        entry.HighlightForSearch = true;
                        return true;
                    }
                    else if (entry.PID.ToString().Contains(searchString))
                    {
                        entry.HighlightForSearch = true;
                        return true;
                    }
                    else if (entry.line.Contains(searchString))
                    {
                        HighlightForSearch = true;
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
