/*
 * Collects the incidents of one process ID and takes the process path from its log lines. Each
 * parsed line goes to the incident with the same instance number and module letter, which is
 * created the first time it is needed. A line mentioning g_CurrentExecutable sets ProcessPath.
 * Highlight clearing, search counts and filter updates are passed down to the incidents.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    internal class EventProcess3
    {
        public long ProcessId { get; }
        public string? ProcessPath { get; set; } = null;

        public List<EventIncident3> EventIncidents3List { get; set; } = new List<EventIncident3>();
        public string Display_ProcessDetailExpanderHeader
        {
            get
            {
                // Example: "1234    (5 instances) " followed by the path. While ProcessPath is
                // null, nothing follows the count.
                return ProcessId.ToString() + "    (" + EventIncidents3List.Count.ToString() + " instances) " + ProcessPath;
            }
        }
        private bool _Highlight = false;
        public bool IsHighlighted { get { return _Highlight; } }
        public SolidColorBrush GetHighlight
        {
            get
            {
                if (_Highlight)
                {
                    return new SolidColorBrush(Colors.Yellow);
                }
                return new SolidColorBrush(Colors.Transparent);
            }
        }

        Filters _filters;
        internal EventProcess3(long processId, Filters filters)
        {
            ProcessId = processId;
            _filters = filters;
        }

        public double GetWidth { get { return (System.Windows.Application.Current.MainWindow as MainWindow).ActualWidth * 1.25; } }
        public void AddParsedLine3(ParsedLine3? parsedLine)
        {
            if (parsedLine != null)
            {
                // The lookup runs from the newest incident backward, so a line joins the latest
                // incident with the same number and module.
                EventIncident3? thisIncident = FindIncident(parsedLine.Instance, parsedLine.Module);
                if (thisIncident == null)
                {
                    thisIncident = new EventIncident3(parsedLine.Instance, parsedLine.Module, parsedLine.Timestamp, _filters);
                    EventIncidents3List.Add(thisIncident);
                }
                thisIncident.AddParsedLine3(parsedLine);

                // The path is the text after the first '=', minus one trailing tab. Without an
                // '=', IndexOf gives -1 and the whole detail is kept. A later matching line
                // overwrites an earlier path.
                if (parsedLine.Detail.Contains("g_CurrentExecutable"))
                {
                    ProcessPath = parsedLine.Detail.Substring(parsedLine.Detail.IndexOf('=') + 1);
                    if (ProcessPath.EndsWith("\t"))
                    {
                        ProcessPath = ProcessPath.Substring(0, ProcessPath.Length - 1);
                    }
                }
            }
        }
        public void ClearHighlights()
        {
            _Highlight = false;
            foreach (var inc in EventIncidents3List)
            {
                inc.ClearHighlights();
            }

        }
        /// <summary>
        /// Counts incidents, not lines, and EventClass3 sums this both for its line count and for
        /// its search step.
        /// </summary>
        public int GetLineCount()
        {
            int count = 0;
            foreach (var incident in EventIncidents3List)
            {
                count += 1;
            }
            return count;
        }
        /// <summary>
        /// As in EventIncident3, a process whose incidents have no hits but which matched by PID
        /// counts as one.
        /// </summary>
        public int GetSearchCount()
        {
            int count = 0;
            foreach (var incident in EventIncidents3List)
            {
                count += incident.GetSearchCount();
            }
            if (count == 0)
            {
                if (IsHighlighted)
                    count++;
            }
            return count;
        }
        public void SearchFor3(string searchString, BackgroundWorker worker, ref int on, int frequency)
        {
            // Only an exact match counts, so a partial PID does not mark the process.
            if (searchString.Equals(ProcessId.ToString()))
            {
                _Highlight = true;
            }
            // All incidents are searched even after a hit, so each one refreshes its own state.
            foreach (var inc in EventIncidents3List)
            {
                if (inc.SearchFor3(searchString, worker, ref on, frequency))
                {
                    _Highlight = true;
                }
            }
        }

        /// <summary>
        /// The same Filters object is handed to every incident, so a later change to its fields is
        /// seen by all of them.
        /// </summary>
        public void UpdateFilters(Filters filters)
        {
            _filters = filters;
            foreach (var inc in EventIncidents3List)
            {
                inc.UpdateFilters(_filters);
            }
        }

        private EventIncident3? FindIncident(long incidentId, string module)
        {
            for (int i = EventIncidents3List.Count - 1; i >= 0; i--)
            {
                if ((incidentId == EventIncidents3List[i].Incident) && (module.Equals(EventIncidents3List[i].Module)))
                {
                    return EventIncidents3List[i];
                }
            }
            return null;
        }
    }
}
