/*
 * Opens a log file the user picks and reads it on a BackgroundWorker into a Class3_LogFile and a
 * DisplayClass of per-process lines. Only when the read succeeds are they moved into the window's
 * fields and the process and bad-line lists bound. The one Filters instance is shared: the
 * checkboxes write into it, each new log file receives it, and UpdateFilters applies it again to
 * the loaded log. Searches run in the background over _displayClass3, which is registered with the
 * loaded process list, and over _displayClass; the count shown comes from the log file.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace ParsePsfDebugLog
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This same instance is passed to every Class3_LogFile, so checkbox states set before a
        /// load already reach the log that is loaded next.
        /// </summary>
        private readonly Filters _filters = new Filters();
        /// <summary>
        /// Null until the first load succeeds; Filter_Click and Button_FindClick stop early while
        /// it is null.
        /// </summary>
        private Class3_LogFile _logFile = null;
        private readonly DisplayClass3 _displayClass3 = new DisplayClass3();
        /// <summary>
        /// Replaced only when a load completes without error, so a failed load leaves the previous
        /// one in place.
        /// </summary>
        private DisplayClass _displayClass = new DisplayClass();

        public MainWindow()
        {
            InitializeComponent();
            // Builds the window icon at 16, 32, 48 and 256 pixels from the drawing kept in the
            // application resources.
            Icon = IconDynamicBuilder.FromDrawingImage((DrawingImage)Application.Current.Resources["AppIconDrawing"], new int[] { 16, 32, 48, 256 });
        }

        private void Button_OpenClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Log files (*.log;*.txt)|*.log;*.txt|All files (*.*)|*.*" };
            // ShowDialog returns null or false when the dialog is cancelled; only true goes on to
            // load.
            if (dialog.ShowDialog(this) != true) return;
            string filePath = dialog.FileName;
            FileLabel.Content = filePath;
            // Labels and lists are cleared before the background read starts, so results from the
            // previous file are not shown while the new one loads.
            LineCountLabel.Content = "";
            SearchCount.Content = "";
            ProcessList.ItemsSource = null;
            BadLinesList.ItemsSource = null;
            // Kept local while the worker fills it and stored in the field only at completion, so
            // the field never points at a half-filled object.
            DisplayClass displayClass = new DisplayClass();

            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            // BackgroundWorker raises ProgressChanged on the thread that started it, here the UI
            // thread, so the bar can be set directly.
            worker.ProgressChanged += (s, args) => LoadProgress.Value = args.ProgressPercentage;
            worker.DoWork += (s, args) =>
            {
                // The worker is passed in so the log file can report progress; the object reaches
                // the completion handler through args.Result.
                args.Result = new Class3_LogFile(filePath, worker, _filters);
                foreach (string line in File.ReadLines(filePath))
                {
                    // Empty lines are skipped, and lines that LineEntry marks as invalid are not
                    // added.
                    if (line.Length == 0) continue;
                    LineEntry entry = new LineEntry(line);
                    if (!entry.IsInvalid) displayClass.AddEntry(entry);
                }
            };
            worker.RunWorkerCompleted += (s, args) =>
            {
                // An exception thrown in DoWork arrives here as args.Error; nothing is assigned,
                // so the fields keep the previous log while the lists stay empty.
                if (args.Error != null)
                {
                    MessageBox.Show(this, args.Error.Message, "Unable to read the log");
                    return;
                }
                _logFile = (Class3_LogFile)args.Result;
                _displayClass = displayClass;
                _displayClass3.RegisterList(_logFile.Class3_ProcessList);
                // Each filter checkbox is enabled only when the loaded log holds entries of that
                // kind.
                CB_PsfFtaCom.IsEnabled = _logFile.HasAny_PsfFtaCom;
                CB_Runtime.IsEnabled = _logFile.HasAny_runtime;
                CB_MfrFrf.IsEnabled = _logFile.HasAny_MfrFrf;
                CB_Registry.IsEnabled = _logFile.HasAny_Registry;
                CB_EnvVar.IsEnabled = _logFile.HasAny_EnvVar;
                CB_DynDll.IsEnabled = _logFile.HasAny_DynDll;
                CB_Com.IsEnabled = _logFile.HasAny_Com;
                LineCountLabel.Content = _logFile.TotalLineCount.ToString() + " lines";
                ProcessList.ItemsSource = _logFile.Class3_ProcessList;
                BadLinesList.ItemsSource = _logFile.BadLines;
            };
            worker.RunWorkerAsync();
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, and comparing with true turns null into false.
            _filters.Filter_PsfFtaCom = CB_PsfFtaCom.IsChecked == true;
            _filters.Filter_Runtime = CB_Runtime.IsChecked == true;
            _filters.Filter_MfrFrf = CB_MfrFrf.IsChecked == true;
            _filters.Filter_Registry = CB_Registry.IsChecked == true;
            _filters.Filter_EnvVar = CB_EnvVar.IsChecked == true;
            _filters.Filter_DynDll = CB_DynDll.IsChecked == true;
            _filters.Filter_Com = CB_Com.IsChecked == true;
            _filters.Filter_SearchNotFound = CB_SearchNotFound.IsChecked == true;
            // The filter settings are stored even without a log, so they apply to the next one
            // loaded.
            if (_logFile == null) return;
            _logFile.UpdateFilters(_filters);
            // The same list object stays bound, so the grid has to be refreshed to show the
            // changed filtering.
            ProcessList.Items.Refresh();
        }

        private void Button_FindClick(object sender, RoutedEventArgs e)
        {
            if (_logFile == null) return;
            string searchString = SearchStringTB.Text;
            // An empty search string clears the search state in both display objects and the
            // count, with no background work.
            if (searchString.Length == 0)
            {
                _displayClass3.ClearSearch3();
                _displayClass.ClearSearch();
                SearchCount.Content = "";
                ProcessList.Items.Refresh();
                return;
            }
            // Kept disabled until completion so a second search cannot run over the same objects
            // at the same time.
            SearchButton.IsEnabled = false;
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, args) => LoadProgress.Value = args.ProgressPercentage;
            worker.DoWork += (s, args) =>
            {
                // Both searches run one after the other on the worker thread.
                _displayClass3.SearchFor3(searchString, worker);
                _displayClass.SearchFor(searchString, worker);
            };
            worker.RunWorkerCompleted += (s, args) =>
            {
                SearchButton.IsEnabled = true;
                // The count is read from the log file only after both searches have finished.
                SearchCount.Content = _logFile.GetSearchCount().ToString() + " found";
                ProcessList.Items.Refresh();
            };
            worker.RunWorkerAsync();
        }

        private void Button_ProcessEventsClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the process row it sits in; the cast throws if it is
            // anything else.
            Class3_Process process = (Class3_Process)((Button)sender).DataContext;
            // Matches on process id; no window opens when the loaded DisplayClass has no lines for
            // that process.
            ProcessLines processLines = _displayClass.ProcessLinesList.Find(p => p.PID == process.ProcessId);
            if (processLines != null)
            {
                new ProcessEventsWindow(processLines) { Owner = this }.Show();
            }
        }
    }
}
