/*
 * Holds the incidents of one process id, creating each incident the first time a line with its
 * instance number and module letter arrives. It takes the executable path from a line mentioning
 * g_CurrentExecutable and shows it in its expander header. Search, highlight clearing and filter
 * updates are passed down to every incident, and the process itself is highlighted when its id or
 * any of its incidents matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    class Class3_Process
    {
        public long ProcessId { get; }
        public string ProcessPath { get; set; } = null;

        public bool IsHighlighted
        {
            get {
                return _Highlight;
            }
        }

        public SolidColorBrush GetHighlight
        {
            get
            {
                if (_Highlight)
                {
                    return new SolidColorBrush(Colors.Yellow);
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        public List<Class3_EventIncident> EventIncidents3List { get; set; } = new List<Class3_EventIncident>();
        private bool _Highlight = false;
        private Filters _filters;

        public Class3_Process(long processId, Filters filters)
        {
            ProcessId = processId;
            _filters = filters;
        }

        public void AddClass3_ParsedLine(Class3_ParsedLine parsedLine)
        {
            if (parsedLine != null)
            {
                // Lines are grouped by the pair of instance number and module letter, so the same
                // number under two modules gives two incidents.
                Class3_EventIncident Class3_Incident = FindIncident(parsedLine.Instance, parsedLine.Module);
                if (Class3_Incident == null)
                {
                    // The incident's timestamp comes from the line that creates it.
                    Class3_Incident = new Class3_EventIncident(parsedLine.Instance, parsedLine.Module, parsedLine.Timestamp, _filters);
                    EventIncidents3List.Add(Class3_Incident);
                }
                Class3_Incident.AddClass3_ParsedLine(parsedLine);
                if (parsedLine.Detail.Contains("g_CurrentExecutable"))
                {
                    // Takes the text after the first "="; with no "=", IndexOf returns -1 and the
                    // whole Detail is kept. One trailing tab is then removed, and any later
                    // matching line overwrites the path.
                    this.ProcessPath = parsedLine.Detail.Substring(parsedLine.Detail.IndexOf('=') + 1);
                    if(ProcessPath.EndsWith("\t"))
                    {
                        ProcessPath = ProcessPath.Substring(0, ProcessPath.Length - 1);
                    }
                }
            }
        }

        public string Display_ProcessDetailExpanderHeader
        {
            get
            {
                // Example: process 1234 with 5 incidents gives "1234    (5 instances) " followed
                // by the path, or nothing after the space while no path is known.
                return ProcessId.ToString() + "    (" + EventIncidents3List.Count.ToString() + " instances) " + ProcessPath;
            }
        }

        public double GetWidth
        {
            get
            {
                // The listview is 25% wider than the main window
                return (((MainWindow)Application.Current.MainWindow).ActualWidth) * 1.25;
            }
        }

        /// <summary>
        /// Returns the number of incidents, each counted once however many lines it holds.
        /// </summary>
        public int GetLineCount()
        {
            int Count = 0;
            foreach (Class3_EventIncident entry in EventIncidents3List)
            {
                ++Count;
            }
            return Count;
        }

        /// <summary>
        /// Sums the incident counts; a process highlighted only by its own id reports 1.
        /// </summary>
        public int GetSearchCount()
        {
            int Count = 0;
            foreach (Class3_EventIncident Class3_Incident in EventIncidents3List)
            {
                Count += Class3_Incident.GetSearchCount();
            }
            if (Count == 0)
            {
                if (_Highlight) ++Count;
            }
            return Count;
        }

        public void ClearHighlights()
        {
            _Highlight = false;
            foreach (Class3_EventIncident Class3_Incident in EventIncidents3List)
            {
                Class3_Incident.ClearHighlights();
            }
        }

        /// <summary>
        /// _Highlight is never reset here, so ClearHighlights must run first. Every incident is
        /// searched, even after a match.
        /// </summary>
        public void SearchFor3(string searchString, BackgroundWorker worker, ref int on, int frequency)
        {
            if(searchString.Equals(ProcessId.ToString()))
            {
                _Highlight = true;
            }
            foreach (Class3_EventIncident Class3_Incident in EventIncidents3List)
            {
                if(Class3_Incident.SearchFor3(searchString, worker, ref on, frequency))
                {
                    _Highlight = true;
                }
            }
        }
        public void UpdateFilters(Filters filters)
        {
            _filters = filters;
            foreach (Class3_EventIncident Class3_Incident in EventIncidents3List)
            {
                Class3_Incident.UpdateFilters(_filters);
            }
        }

        /// <summary>
        /// Scans from the newest incident backwards. An incident is only added when this search
        /// returns null, so each pair occurs at most once, and the backward order finds recent
        /// incidents quickest.
        /// </summary>
        private Class3_EventIncident FindIncident(long incidentId, string module)
        {
            for(int i = EventIncidents3List.Count-1; i >= 0; --i)
            {
                if (incidentId == EventIncidents3List[i].Incident && module.Equals(EventIncidents3List[i].Module))
                {
                    return EventIncidents3List[i];
                }
            }
            return null;
        }
    }
}
