/*
 * Holds the parsed lines that share one incident number and module letter within a process, and
 * supplies the text, brushes and visibility the display binds to. EventProcess3 creates an
 * incident and appends lines through AddParsedLine3. Visibility is decided from the module letter,
 * the first line's detail and the shared Filters. SearchFor3 only ever sets the incident's
 * highlight, so ClearHighlights must run before a new search, as EventClass3.SearchFor3 does.
 * GetSearchCount then feeds the filter that hides incidents without hits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    internal class EventIncident3
    {
        public long Incident { get; internal set; } = 0;
        public string Module { get; internal set; } = string.Empty;
        public SolidColorBrush Background_SolidColorBrush { get { return Display_HeaderBackground(Module); } }
        /// <summary>
        /// Maps the module letter to a brush from application resources. "F" and "M" share the file
        /// brush, and "R", "E", "D" and "C" each have their own. "l", "r", "x" and any other letter
        /// fall through to the "Other" brush.
        /// </summary>
        public SolidColorBrush Display_HeaderBackground(string module)
        {
            switch (module)
            {
                case "F":
                case "M":
                    return System.Windows.Application.Current.Resources["SBrushModule_File"] as SolidColorBrush;
                case "R":
                    return System.Windows.Application.Current.Resources["SBrushModule_Registry"] as SolidColorBrush;
                case "E":
                    return System.Windows.Application.Current.Resources["SBrushModule_EnvVar"] as SolidColorBrush;
                case "D":
                    return System.Windows.Application.Current.Resources["SBrushModule_Dll"] as SolidColorBrush;
                case "C":
                    return System.Windows.Application.Current.Resources["SBrushModule_Com"] as SolidColorBrush;
                case "l": //  Launcher
                    break;
                case "r":
                    break;
                case "x":   //  psf
                    break;
            }
            return System.Windows.Application.Current.Resources["SBrushModule_Other"] as SolidColorBrush;
        }
        public double Timestamp { get; internal set; } = 0;
        public List<ParsedLine3> ParsedLine3List { get; set; } = new List<ParsedLine3>();
        private bool _Highlight = false;
        public bool IsHighlighted { get { return _Highlight; } }
        /// <summary>
        /// A new brush is built on each read: yellow when highlighted and transparent otherwise.
        /// </summary>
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
        public string GetTimeStamp
        {
            get
            {
                // Pads the default string form of the timestamp to 12 characters so that headers
                // line up.
                return Timestamp.ToString().PadRight(12);
            }
        }
        public string Display_IncidentDetailExpanderheader
        {
            get
            {
                // Example: "1.5" padded to 12, then " Module=F Incident=3 Count=4", then the first
                // line's detail.
                string header = GetTimeStamp
                    + " Module=" + Module
                    + " Incident=" + Incident.ToString()
                    + " Count=" + ParsedLine3List.Count.ToString();
                // The length before the first detail is kept so the second row can be indented by
                // len + 1 spaces. The loops below produce that count because they run from 0 to
                // len inclusive.
                int len = header.Length;
                if (ParsedLine3List.Count > 0)
                {
                    header = header + " " + ParsedLine3List[0].Detail;
                }
                if (ParsedLine3List.Count > 1)
                {
                    // With three or more lines whose last detail starts with "Calling", the second
                    // row shows the line before it. With exactly two lines, the last one is shown
                    // even if it starts with "Calling".
                    if ((ParsedLine3List[ParsedLine3List.Count - 1].Detail.StartsWith("Calling")) && (ParsedLine3List.Count > 2))
                    {
                        header += "\n";
                        for (int i = 0; i <= len; i++)
                            header += " ";
                        header += ParsedLine3List[ParsedLine3List.Count - 2].Detail;
                    }
                    else
                    {
                        header += "\n";
                        for (int i = 0; i <= len; i++)
                            header += " ";
                        header += ParsedLine3List[ParsedLine3List.Count - 1].Detail;
                    }
                }
                return header;
            }
        }
        public string Display_IncidentToolTip
        {
            get
            {
                if (ParsedLine3List.Count > 0)
                {
                    // Long details are cut to their last 80 characters, so a 100-character detail
                    // loses its first 20.
                    if (ParsedLine3List[0].Detail.Length > 80)
                        return ParsedLine3List[0].Detail.Substring(ParsedLine3List[0].Detail.Length - 80, 80);
                    return ParsedLine3List[0].Detail;
                }
                return "No details available";
            }
        }
        Filters _filters;
        internal EventIncident3(long incident, string module, double timestamp, Filters filters)
        {
            Incident = incident;
            Module = module;
            Timestamp = timestamp;
            _filters = filters;

        }

        /// <summary>
        /// Uses the main window's current width times 1.25. The as cast yields null when the main
        /// window is not a MainWindow.
        /// </summary>
        public double GetWidth { get { return (System.Windows.Application.Current.MainWindow as MainWindow).ActualWidth * 1.25; } }

        public void AddParsedLine3(ParsedLine3 parsedline)
        {
            ParsedLine3List.Add(parsedline);
        }
        public Visibility GetVisibilityBasedOnFilters
        {
            get
            {
                // Each module letter is hidden when its own filter flag is set, and "F" and "M"
                // both follow Filter_MfrFrf.
                switch (Module)
                {
                    case "C": if (_filters.Filter_Com) return Visibility.Collapsed;
                        break;
                    case "D": if (_filters.Filter_DynDll) return Visibility.Collapsed;
                        break;
                    case "E": if (_filters.Filter_EnvVar) return Visibility.Collapsed;
                        break;
                    case "F": if (_filters.Filter_MfrFrf) return Visibility.Collapsed;
                        break;
                    case "M": if (_filters.Filter_MfrFrf) return Visibility.Collapsed;
                        break;
                    case "R": if (_filters.Filter_Registry) return Visibility.Collapsed;
                        break;
                    case "r":
                        if (_filters.Filter_Runtime) return Visibility.Collapsed;
                        // Runtime incidents whose first detail starts with CoCreate, CoGet, CoLoad
                        // or CLSIDFromProgID, in any case, are also hidden by the COM filter.
                        if (_filters.Filter_Com)
                        {
                            if (ParsedLine3List.Count > 0)
                            {
                                if ((ParsedLine3List[0].Detail.StartsWith("CoCreate", StringComparison.InvariantCultureIgnoreCase)) ||
                                    (ParsedLine3List[0].Detail.StartsWith("CoGet", StringComparison.InvariantCultureIgnoreCase)) ||
                                    (ParsedLine3List[0].Detail.StartsWith("CoLoad", StringComparison.InvariantCultureIgnoreCase)) ||
                                    (ParsedLine3List[0].Detail.StartsWith("CLSIDFromProgID", StringComparison.InvariantCultureIgnoreCase)))
                                { return Visibility.Collapsed; }
                            }
                        }
                        break;
                }
                // With the search-not-found filter on, an incident is hidden only when neither it
                // nor any of its lines is highlighted.
                if (_filters.Filter_SearchNotFound)
                {
                    if ((_Highlight == false) && (GetSearchCount() == 0))
                    {
                        return Visibility.Collapsed;
                    }
                }
                return Visibility.Visible;
            }
        }
        public void ClearHighlights()
        {
            _Highlight = false;
            foreach (var parsed in ParsedLine3List)
            {
                parsed.ClearHighlights();
            }
        }

        public int GetLineCount()
        {
            return ParsedLine3List.Count;
        }
        /// <summary>
        /// Sums the hits of the lines. When there are none but the incident itself matched, for
        /// example by its number, the incident counts as one.
        /// </summary>
        public int GetSearchCount()
        {
            int count = 0;
            foreach (ParsedLine3 parsedLine in ParsedLine3List)
            {
                count += parsedLine.GetSearchCount();
            }
            if (count == 0)
            {
                if (_Highlight)
                    count++;
            }
            return count;
        }

        public bool SearchFor3(string searchString, BackgroundWorker worker, ref int on, int frequency)
        {
            // The incident number must equal the search string exactly, so "12" does not match
            // incident 123.
            if (searchString.Equals(Incident.ToString()))
            {
                _Highlight = true;
            }
            // Every line is searched without stopping at the first hit, so each line's highlight
            // is refreshed, and on goes up once per line.
            foreach (var parsedLine in ParsedLine3List)
            {
                if (parsedLine.SearchFor3(searchString, worker, ref on, frequency))
                {
                    _Highlight = true;
                }
                on++;
            }
            // Returns the incident flag, which stays true from an earlier search unless
            // ClearHighlights ran first.
            return _Highlight;
        }

        public void UpdateFilters(Filters filters)
        {
            _filters = filters;
        }
    }
}
