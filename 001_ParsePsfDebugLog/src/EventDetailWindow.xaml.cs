using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
/*
 *   This opens the child-window from the Event list.
 *
 *   It is passed a single event.
 *   It writes a header  which summarizes the event,
 *   Below this, there is a StackPanel which has TextBlock entries for the 0,1 or more lines
 *   in the event.
 */

namespace ParsePsfDebugLog
{
    /// <summary>
    /// Interaction logic for EventDetailWindow.xaml
    /// </summary>
    public partial class EventDetailWindow : Window
    {
        private String RememberedSearch = "";

        /// <summary>
        /// Half-transparent yellow, alpha 128 of 255, so the line text stays readable under the
        /// highlight.
        /// </summary>
        private SolidColorBrush YellowBrush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 128));

        public EventDetailWindow(EventLines eventLines)
        {
            InitializeComponent();
            // TheSP starts with one TextBlock per line of the event; an event with no lines leaves
            // it empty.
            TheSP.Children.Clear();
            UpdateTheLabel(eventLines);

            foreach (LineEntry le in eventLines.EventList)
            {
                TextBlock tb = new TextBlock();
                tb.Text = le.line;
                TheSP.Children.Add(tb);
            }
        }


        private void Button_FindTextClick3(object sender, RoutedEventArgs e)
        {

            if (SearchStringTB3.Text.Length > 0)
            {
                // A repeated click with the same text does nothing, so highlights already set stay
                // as they are.
                if (!SearchStringTB3.Text.Equals(this.RememberedSearch))
                {
                    // Every child of TheSP is a TextBlock, one per event line, added in the
                    // constructor, so the cast cannot fail.
                    foreach (TextBlock o in TheSP.Children)
                    {
                        // Matching is case-sensitive and ordinal-free substring search as done by
                        // String.Contains.
                        if (o.Text.Contains(SearchStringTB3.Text))
                        {
                            o.Background = YellowBrush;
                        }
                        else
                        {
                            o.Background = null;
                        }
                    }
                }
            }
            else
            {
                // Empty string.   Clear all highlighting.
                foreach (TextBlock o in TheSP.Children)
                {
                    o.Background = null;
                }
            }
            // Recorded on every click, including an empty one, so searching the same text again
            // after clearing will highlight again.
            RememberedSearch = SearchStringTB3.Text;
        }



        private void UpdateTheLabel(EventLines eventLines)
        {
            TheLabel.Content = "Rows: " + eventLines.GetIndexRange + "  Pid/Thread: " + eventLines.GetPidAsString + "  Intercept: " + eventLines.Intercept;
        }

    }
}
