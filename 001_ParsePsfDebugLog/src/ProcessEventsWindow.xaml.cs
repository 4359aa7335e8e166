/*
 * Shows every event of one process as a list of UC_EventLines summary controls and lets the user
 * search them. A search sets each EventLines' HighlightForSearch flag, then asks every control to
 * Refresh so its colours follow the flags, and reports how many events matched.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ParsePsfDebugLog
{
    /// <summary>
    /// Interaction logic for ProcessEventsWindow.xaml
    /// </summary>
    public partial class ProcessEventsWindow : Window
    {
        public ProcessLines _ProcessLines { get; internal set; }
        public ProcessEventsWindow(ProcessLines processLines)
        {
            InitializeComponent();
            _ProcessLines = processLines;
            UpdateTheLabel(_ProcessLines);

            // Set up a Stack Panel
            foreach (EventLines el in _ProcessLines.EventLinesList)
            {
                // One control is added per event, in list order, so the panel holds only
                // UC_EventLines; the search handler relies on this when it casts each child.
                UC_EventLines ucel = new UC_EventLines(el);
                EventDetailsSP.Children.Add(ucel);
            }
        }

        internal void UpdateTheLabel(ProcessLines processLines)
        {
            TheLabel.Content = "Process ID: " + processLines.PID.ToString();
        }

        public string RememberedSearch { get; set; } = "";

        private void Button_FindTextClick2(object sender, RoutedEventArgs e)
        {
            if (SearchStringTB2.Text.Length > 0)
            {
                int count = 0;
                foreach (EventLines el in _ProcessLines.EventLinesList)
                {
                    // The flag is cleared first so an event that matched an earlier search but not
                    // this one loses its highlight.
                    el.HighlightForSearch = false;
                    if (el.SearchFor(SearchStringTB2.Text))
                    {
                        el.HighlightForSearch = true;
                        count++;
                    }
                }

                // This runs only after all flags are set, because Refresh reads HighlightForSearch
                // to pick each control's colours.
                foreach(UC_EventLines el in EventDetailsSP.Children)
                {
                    el.Refresh();
                }


                SearchCount2.Content = count.ToString() + " found.";
                SearchCount2.Visibility = Visibility.Visible;
            }
            else
            {
                // An empty search only hides the count; flags and colours from the previous search
                // stay as they were.
                SearchCount2.Visibility = Visibility.Hidden;
            }
        }
    }
}
