/*
 * Holds the EventLines groups of one PID and exposes the highlight state and brushes the display
 * binds to. AddEvent puts each entry into the group with the same instance number and creates that
 * group the first time it is needed. The highlight getter reports true when the process flag or
 * any group holds a hit. Search and selection share one flag, so both are shown through the same
 * state.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    public class ProcessLines
    {

        public int PID { get; internal set; }
        public List<EventLines> EventLinesList { get; internal set; } = new List<EventLines>();
        bool _HighlightForSearch = false;
        /// <summary>
        /// True if the process flag or any group's flag is set. Setting it changes only the process
        /// flag.
        /// </summary>
        public bool HighlightForSearch
        {
            get
            {
                if (_HighlightForSearch)
                {
                    return true;
                }
                else
                {
                    if (EventLinesList.Count > 0)
                    {
                        foreach (var evLine in EventLinesList)
                        {
                            if (evLine.HighlightForSearch)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            set => _HighlightForSearch = value;
        }
        /// <summary>
        /// Reads and writes the search flag, so selection and search are not separate states.
        /// </summary>
        public bool HighlightForSelect
        {
            get { return HighlightForSearch; }
            set
            {
                HighlightForSearch = value;
            }
        }

        SolidColorBrush YellowBrush;
        SolidColorBrush BluishBrush;
        SolidColorBrush TransparentBrush;
        public ProcessLines(int Pid, SolidColorBrush yellowBrush, SolidColorBrush bluishBrush, SolidColorBrush transparentBrush)
        {
            PID = Pid;
            YellowBrush = yellowBrush;
            BluishBrush = bluishBrush;
            TransparentBrush = transparentBrush;
            HighlightForSearch = false;
        }
        public void AddEvent(LineEntry entry)
        {
            EventLines? evLines = FindMatching(entry);
            if (evLines != null)
            {
                evLines.Add(entry);
            }
            else
            {
                EventLines ev = new EventLines(entry, YellowBrush);
                EventLinesList.Add(ev);
            }
        }
        /// <summary>
        /// Groups are cleared first, which also clears their entries. Clearing only the process
        /// flag would leave the getter true through any marked group.
        /// </summary>
        public void ClearHighlightForSearch()
        {
            foreach (var evLines in EventLinesList)
            {
                evLines.HighlightForSearch = false;
            }
            HighlightForSearch = false;
        }
        public SolidColorBrush GetSearchBackground
        {
            get
            {
                if (HighlightForSearch)
                {
                    return YellowBrush;
                }
                return TransparentBrush;
            }
        }
        public SolidColorBrush GetSelectBackground
        {
            get
            {
                if (HighlightForSelect)
                {
                    return BluishBrush;
                }
                return TransparentBrush;
            }
        }
        public int GetEventLinesCount
        {
            get
            {
                return EventLinesList.Count;
            }
        }
        /// <summary>
        /// Counts entries across all groups, while GetEventLinesCount counts groups.
        /// </summary>
        public int GetTotalEventLinesCount
        {
            get
            {
                int count = 0;
                foreach (EventLines eventLines in EventLinesList)
                {
                    count += eventLines.EventList.Count;
                }
                return count;
            }
        }

        internal EventLines? FindMatching(LineEntry entry)
        {
            // The scan starts from the front when the instance is at most half the group count,
            // and from the back otherwise. With 10 groups, instance 3 scans forward and instance 8
            // scans backward. Both scans cover the whole list and return the first equal instance
            // they meet.
            if (entry.Instance <= (EventLinesList.Count / 2))
            {
                for (int i = 0; i < EventLinesList.Count; i++)
                {
                    EventLines? evLines = EventLinesList[i];
                    if (entry.Instance == evLines.Instance)
                    {
                        return evLines;
                    }
                }
            }
            else
            {
                for (int i = EventLinesList.Count - 1; i >= 0; i--)
                {
                    EventLines? evLines = EventLinesList[i];
                    if (entry.Instance == evLines.Instance)
                    {
                        return evLines;
                    }
                }
            }
            return null;
        }
    }
}
