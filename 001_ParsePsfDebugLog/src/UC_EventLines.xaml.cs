/*
 * Shows a one-row summary of a single EventLines and serves as its entry in a process's event
 * list. Search colouring is driven from outside: the owning window sets the event's
 * HighlightForSearch flag and then calls Refresh. Clicking Details marks this row as the selected
 * one among its siblings and opens an EventDetailWindow for the same event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    /// <summary>
    /// Interaction logic for UC_EventLines.xaml
    /// </summary>
    public partial class UC_EventLines : UserControl
    {
        public EventLines _EventLines { get; set; }

        public SolidColorBrush GetSearchBackground2
        {
            get
            {
                return _EventLines.GetSearchBackground;
            }
        }


        public String GetSearch2
        {
            get
            {
                // Gives the flag as the text "True" or "False".
                return _EventLines.HighlightForSearch.ToString();
            }
        }



        /// <summary>
        /// The brushes are looked up by key in the application-wide resources; if a key is missing,
        /// the "as" cast leaves the field null.
        /// </summary>
        private SolidColorBrush YellowBrush = Application.Current.Resources["YellowBrush"] as SolidColorBrush;
        private SolidColorBrush BlueishBrush = Application.Current.Resources["BlueishBrush"] as SolidColorBrush;
        private SolidColorBrush TransparentBrush = Application.Current.Resources["TransBrush"] as SolidColorBrush;

        public UC_EventLines(EventLines eventlines)
        {
            InitializeComponent();
            _EventLines = eventlines;

            // The summary text is copied once, here; later changes to the EventLines show up only
            // if these fields are set again.
            TB_GetIndexRange.Text = _EventLines.GetIndexRange;
            TB_GetTimeRange.Text = _EventLines.GetTimeRange;
            TB_EventListCount.Text = _EventLines.EventList.Count.ToString();
            TB_Intercept.Text = _EventLines.Intercept;
            TB_FirstLine.Text = _EventLines.FirstDetail;
            TB_LastLine.Text = _EventLines.LastDetail;
        }

        public void Refresh()
        {
            // The control's own background is reset on every call, which also removes the blue
            // selection mark set by a Details click; only the text blocks carry the search colour.
            SolidColorBrush backgroundBrush = TransparentBrush;
            this.Background = backgroundBrush;
            if (_EventLines.HighlightForSearch)
            {
                backgroundBrush = _EventLines.GetSearchBackground;
            }
            TB_GetIndexRange.Background = backgroundBrush;
            TB_GetTimeRange.Background = backgroundBrush;
            TB_EventListCount.Background = backgroundBrush;
            TB_Intercept.Background = backgroundBrush;
            TB_FirstLine.Background = backgroundBrush;
            TB_LastLine.Background = backgroundBrush;

        }



        private void Button_DetailsClick(object sender, RoutedEventArgs e)
        {
            // Search the parent's children for one with a non-transparent background.
            // There should be either zero or only one with that attribute.
            // If found, change its background to transparent.
            // Change the current UI changed to light blue.
            SolidColorBrush backgroundBrush = TransparentBrush;
            // This expects the control to sit directly in a VirtualizingStackPanel whose children
            // are all UC_EventLines, so the previous selection can be cleared by resetting every
            // sibling before this one turns blue.
            VirtualizingStackPanel spParent = this.Parent as VirtualizingStackPanel;
            foreach (UC_EventLines action in spParent.Children)
            {
                action.Background = backgroundBrush;
            }
            this.Background = BlueishBrush;

            EventDetailWindow eventDetailWindow = new EventDetailWindow(_EventLines);
            // Show is non-modal, so each click opens another window and earlier ones stay open.
            eventDetailWindow.Show();

        }
    }
}
