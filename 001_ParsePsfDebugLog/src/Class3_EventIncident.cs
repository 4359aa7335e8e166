/*
 * Groups the parsed log lines that share one process, module letter and instance number into an
 * incident, and exposes the properties a WPF view binds to: visibility under the current filters,
 * header and tooltip text, and background and highlight brushes. Search runs top-down: SearchFor3
 * marks the incident when its number matches or any of its lines match, and GetSearchCount sums
 * the line highlights. Highlights are only set here, never reset, so ClearHighlights has to run
 * before each new search. The Filters object is held by reference and read each time visibility is
 * evaluated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    class Class3_EventIncident
    {
        /// <summary>
        /// The instance number parsed from the lines; together with Module it identifies this
        /// incident within one process.
        /// </summary>
        public long Incident { get; internal set; } = 0;
        public string Module { get; internal set; } = string.Empty;
        public List<Class3_ParsedLine> Class3_ParsedLineList { get; set; } = new List<Class3_ParsedLine>();
        /// <summary>
        /// Shared Filters object, replaced only through UpdateFilters; its flags are read on every
        /// visibility get.
        /// </summary>
        private Filters _filters;

        public Class3_EventIncident(long incident, string module, double timestamp, Filters filters)
        {
            Incident = incident;
            Module = module;
            // Set once at construction; adding lines later leaves it unchanged.
            Timestamp = timestamp;
            _filters = filters;
        }

        public void AddClass3_ParsedLine(Class3_ParsedLine parsedline)
        {
            Class3_ParsedLineList.Add(parsedline);
        }

        public double Timestamp { get; internal set; }

        public Visibility GetVisibilityBasedOnFilters
        {
            get
            {
                // Each module letter maps to one filter flag, and a set flag hides the incident.
                // Letters not listed, such as "l" or "NonPsf", are hidden only by the search
                // filter below.
                switch (this.Module)
                {
                    case "C":
                        if (_filters.Filter_Com) return Visibility.Collapsed;
                        break;
                    case "D":
                        if (_filters.Filter_DynDll) return Visibility.Collapsed;
                        break;
                    case "E":
                        if (_filters.Filter_EnvVar) return Visibility.Collapsed;
                        break;
                    case "F":
                    case "M":
                        if (_filters.Filter_MfrFrf) return Visibility.Collapsed;
                        break;
                    case "R":
                        if (_filters.Filter_Registry) return Visibility.Collapsed;
                        break;
                    case "x":
                        if (_filters.Filter_PsfFtaCom) return Visibility.Collapsed;
                        break;
                    case "r":
                        // runtime also has com, com is CoCreateInstance and CocGetClassObject
                        if (_filters.Filter_Runtime) return Visibility.Collapsed;
                        // With the COM filter on, a runtime incident is also hidden when its first
                        // line's Detail begins with one of these COM call names, compared ignoring
                        // case. An incident with no lines is not affected.
                        if (_filters.Filter_Com)
                        {
                            if (this.Class3_ParsedLineList.Count > 0)
                            {
                                if (this.Class3_ParsedLineList[0].Detail.StartsWith("CoCreate", System.StringComparison.InvariantCultureIgnoreCase) ||
                                    this.Class3_ParsedLineList[0].Detail.StartsWith("CoGet", System.StringComparison.InvariantCultureIgnoreCase) ||
                                    this.Class3_ParsedLineList[0].Detail.StartsWith("CoLoad", System.StringComparison.InvariantCultureIgnoreCase) ||
                                    this.Class3_ParsedLineList[0].Detail.StartsWith("CLSIDFromProgID", System.StringComparison.InvariantCultureIgnoreCase)
                                    ) return Visibility.Collapsed;
                            }
                        }
                        break;
                }
                // When the not-found filter is on, an incident stays visible only if it or one of
                // its lines was highlighted by the last search.
                if (_filters.Filter_SearchNotFound && !IsHighlighted && GetSearchCount() == 0)
                {
                    return Visibility.Collapsed;
                }
                else return Visibility.Visible;
            }
        }

        public SolidColorBrush Background_SolidColorBrush
        {
            get
            {
                return Display_HeaderBackground(this.Module);
            }

        }
        /// <summary>
        /// Picks a brush from the application resources by module letter. "x", "l", "r" and any
        /// unlisted letter use the "SBrushModule_Other" brush, and the as cast yields null when a
        /// key holds anything other than a SolidColorBrush.
        /// </summary>
        public SolidColorBrush Display_HeaderBackground(string module)
        {
            switch (module)
            {
                case "x": //PsfFtaCom.txt
                case "l": //PsfLauncher.txt
                case "r": //PsfRuntime.txt
                    break;
                case "F": //MFR.txt
                case "M": //MFR.txt
                    return Application.Current.Resources["SBrushModule_File"] as SolidColorBrush;
                case "R": //Registry.txt
                    return Application.Current.Resources["SBrushModule_Registry"] as SolidColorBrush;
                case "E": //PsfMonitorDll.txt
                    return Application.Current.Resources["SBrushModule_EnvVar"] as SolidColorBrush;
                case "D": //PsfMonitorDll.txt
                    return Application.Current.Resources["SBrushModule_Dll"] as SolidColorBrush;
                case "C": //PsfMonitorDll.txt
                    return Application.Current.Resources["SBrushModule_Com"] as SolidColorBrush;
            }
            return Application.Current.Resources["SBrushModule_Other"] as SolidColorBrush;
        }

        private bool _Highlight = false;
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
        
        public string GetTimeStamp
        {
            get
            {
                // Uses the current culture's number format. Padding to 12 characters lines up the
                // text that follows, and a longer value is not cut.
                return Timestamp.ToString().PadRight(12);
            }
        }

        public string Display_IncidentDetailExpanderheader
        {
            get
            {
                string Display_Incident =  GetTimeStamp + " Module=" + Module + " Incident=" + Incident.ToString() + " Count=" + Class3_ParsedLineList.Count.ToString();
                // The prefix length is taken before any Detail is appended, so the second line can
                // be indented to start under the first Detail.
                int PrefixCount = Display_Incident.Length;
                if(Class3_ParsedLineList.Count > 0)
                {
                    Display_Incident = Display_Incident + " " + Class3_ParsedLineList[0].Detail;
                }
                if(Class3_ParsedLineList.Count > 1)
                {
                    // When the last line starts with "Calling" and there are at least three lines,
                    // the line before it is shown instead. With exactly two lines, the last one is
                    // shown even if it starts with "Calling".
                    if(Class3_ParsedLineList[Class3_ParsedLineList.Count -1].Detail.StartsWith("Calling") && Class3_ParsedLineList.Count > 2)
                    {
                        Display_Incident += "\n";
                        // The loop runs PrefixCount + 1 times, one extra space to match the space
                        // written before the first Detail. Example: a 40-character prefix gets 41
                        // spaces.
                        for (int a = 0; a <= PrefixCount; ++a) Display_Incident += " ";
                        Display_Incident = Display_Incident + Class3_ParsedLineList[Class3_ParsedLineList.Count - 2].Detail;
                    }
                    else
                    {
                        Display_Incident += "\n";
                        for (int a = 0; a <= PrefixCount; ++a) Display_Incident += " ";
                        Display_Incident = Display_Incident + Class3_ParsedLineList[Class3_ParsedLineList.Count - 1].Detail;
                    }
                }
                return Display_Incident;
            }
        }

        public string Display_IncidentToolTip
        {
            get
            {
                if (Class3_ParsedLineList.Count > 0)
                {
                    // Keeps only the last 80 characters of the first line's Detail. Example: a
                    // 100-character Detail is returned from index 20, while a 50-character one is
                    // returned whole.
                    return Class3_ParsedLineList[0].Detail.Substring(Math.Max(0, Class3_ParsedLineList[0].Detail.Length - 80));
                }
                else
                {
                    return "No details available";
                }
            }
        }

        /// <summary>
        /// Needs Application.Current.MainWindow to be a MainWindow; the cast fails for any other
        /// window type.
        /// </summary>
        public double GetWidth
        {
            get
            {
                // The listview is 25% wider than the main window
                return (((MainWindow)Application.Current.MainWindow).ActualWidth) * 1.25;
            }
        }

        public int GetLineCount()
        {
            return Class3_ParsedLineList.Count;
        }

        /// <summary>
        /// Sums the highlighted lines. If none matched but the incident itself was highlighted by
        /// its number, the result is 1, so a match on the incident number alone still counts as
        /// found.
        /// </summary>
        public int GetSearchCount()
        {
            int Count = 0;
            foreach (Class3_ParsedLine parsedline in Class3_ParsedLineList)
            {
                Count += parsedline.GetSearchCount();
            }
            if (Count == 0)
            {
                if (_Highlight) ++Count;
            }
            return Count;
        }

        /// <summary>
        /// Resets this incident and every line it holds. This must come before SearchFor3, because
        /// that method only sets highlights.
        /// </summary>
        public void ClearHighlights()
        {
            _Highlight = false;
            foreach (Class3_ParsedLine parsedline in Class3_ParsedLineList)
            {
                parsedline.ClearHighlights();
            }
        }
        /// <summary>
        /// Checks the incident number for an exact match, then searches every line without stopping
        /// early, so each matching line ends up highlighted. The shared counter on advances once
        /// per line, and the return value tells whether the incident is highlighted after this
        /// pass.
        /// </summary>
        public bool SearchFor3(string searchString, BackgroundWorker worker, ref int on, int frequency)
        {
            if (searchString.Equals(Incident.ToString()))
            {
                _Highlight = true;
            }
            foreach (Class3_ParsedLine parsedline in Class3_ParsedLineList)
            {
                if (parsedline.SearchFor3(searchString, worker, ref on, frequency))
                {
                    _Highlight = true;
                }
                ++on;
            }
            return _Highlight;
        }
        /// <summary>
        /// Only the reference is replaced; the next visibility read uses the new flags.
        /// </summary>
        public void UpdateFilters(Filters filters)
        {
            _filters = filters;
        }

    }
}
