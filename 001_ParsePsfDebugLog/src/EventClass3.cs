/*
 * Reads a debug log file line by line, parses each line with ParsedLine3, and builds a tree of
 * processes keyed by PID, each holding its incidents. Lines that fail to parse go to BadLines. The
 * HasAny flags record which module letters appeared. The constructor does all the reading and
 * reports progress through the worker. SearchFor3 clears all highlights before pushing the search
 * down the tree. UpdateFilters hands a new Filters object to every process and incident.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace ParsePsfDebugLog
{
    internal class EventClass3
    {
        public List<EventProcess3> EventProcess3List { get; set; } = new List<EventProcess3>();
        public List<ParsedLine3> BadLines { get; set; } = new List<ParsedLine3>();
        public int TotalLineCount { get; set; } = 0;
        Filters _filters;

        /// <summary>
        /// Each flag turns true on the first valid line with a matching module letter, and nothing
        /// in this class resets it.
        /// </summary>
        public bool HasAny_Launcher = false;
        public bool HasAny_PsfFtaCom = false;
        public bool HasAny_runtime = false;
        public bool HasAny_MfrFrf = false;
        public bool HasAny_Registry = false;
        public bool HasAny_EnvVar = false;
        public bool HasAny_DynDll = false;
        public bool HasAny_Com = false;
        public bool HasAny_BadLines = false;
        internal EventClass3(string filePath, BackgroundWorker worker, Filters filters)
        {
            EventProcess3List.Clear();
            BadLines.Clear();
            _filters = filters;

            // For progressbar updates
            long totalReadBytes = 0;
            long lastReadBytes = 0;
            // Progress is reported once per this many characters read. The step is 2000 for files
            // up to 20000 bytes, and a hundredth of the file length otherwise.
            long BytesPerProgressbar = 2000;
            long totalBytes = new FileInfo(filePath).Length;
            if (totalBytes > 20000)
                BytesPerProgressbar = totalBytes / 100;

            TotalLineCount = 0;

            // File.ReadLines enumerates the file lazily, so lines are read one at a time rather
            // than loading the whole log at once.
            foreach (string? line in File.ReadLines(filePath))
            {
                // Any exception while handling a line is swallowed by the empty catch, so a line
                // that throws is skipped and reading goes on with the next one.
                try
                {
                    // Empty lines are neither counted in TotalLineCount nor parsed.
                    if ((line != null) && (line.Length > 0))
                    {
                        TotalLineCount++;
                        // Spaces or a tab right after an opening bracket are dropped, and a space
                        // is put after each closing bracket, so bracketed fields split cleanly: "[
                        // 12]F" becomes "[12] F".
                        string newLine = line.Replace("[ ", "[").Replace("[\t", "[").Replace("]", "] ");
                        ParsedLine3? parsedLine = new ParsedLine3(newLine);
                        if (parsedLine != null)
                        {
                            if (parsedLine.IsInvalid)
                            {
                                BadLines.Add(parsedLine);
                                HasAny_BadLines = true;
                            }
                            else
                            {
                                // Processes are found by PID in list order and a new one is
                                // appended on first sight, so the list keeps the order in which
                                // PIDs first appear.
                                EventProcess3? currentEventProcess = FindEventProcess3ByPID(parsedLine.PID);
                                if (currentEventProcess == null)
                                {
                                    currentEventProcess = new EventProcess3(parsedLine.PID, filters);
                                    EventProcess3List.Add(currentEventProcess);
                                }
                                currentEventProcess.AddParsedLine3(parsedLine);

                                // "F" and "M" set the same flag. Letters not listed here, and
                                // "NonPsf", set none.
                                switch (parsedLine.Module)
                                {
                                    case "l": HasAny_Launcher = true;
                                        break;
                                    case "x": HasAny_PsfFtaCom = true;
                                        break;
                                    case "r": HasAny_runtime = true;
                                        break;
                                    case "F":
                                    case "M": HasAny_MfrFrf = true;
                                        break;
                                    case "R": HasAny_Registry = true;
                                        break;
                                    case "E": HasAny_EnvVar = true;
                                        break;
                                    case "D": HasAny_DynDll = true;
                                        break;
                                    case "C": HasAny_Com = true;
                                        break;
                                }

                            }
                        }

                    }
                    if (worker != null)
                    {
                        // line.Length counts the characters of the line without its line ending,
                        // while totalBytes is the file size in bytes.
                        totalReadBytes += line.Length;
                        lastReadBytes += line.Length;
                        if (lastReadBytes >= BytesPerProgressbar)
                        {
                            double percentage = totalReadBytes * 100.0 / totalBytes;
                            worker.ReportProgress((int)(percentage));
                            // After a report, lastReadBytes keeps only the part past the last
                            // whole step. With a step of 1000 and 2300 read, multiple is 2 and
                            // lastReadBytes becomes 300.
                            long multiple = totalReadBytes / BytesPerProgressbar;
                            lastReadBytes = totalReadBytes - (multiple * BytesPerProgressbar);
                        }
                    }
                }
                catch
                { }
            }

            // A final 100 is reported after the last line, whatever the running percentage
            // reached.
            if (worker != null)
            {
                worker.ReportProgress(100);
            }
        }
        public void ClearHighlights()
        {
            foreach (var evProcess in EventProcess3List)
            {
                evProcess.ClearHighlights();
            }
        }
        /// <summary>
        /// Sums each process's GetLineCount, which counts incidents, so the result is the number of
        /// incidents rather than parsed lines.
        /// </summary>
        public int GetLineCount()
        {
            int count = 0;
            foreach (var evProcess in EventProcess3List)
            {
                count += evProcess.GetLineCount();
            }
            return count;
        }
        /// <summary>
        /// Sums the per-process search counts. A process with no matching lines can still add one
        /// when the process itself matched.
        /// </summary>
        public int GetSearchCount()
        {
            int count = 0;
            foreach (var evProcess in EventProcess3List)
            {
                count += evProcess.GetSearchCount();
            }
            return count;
        }
        public void SearchFor3(string searchString, BackgroundWorker worker)
        {
            // Highlights are cleared first because the process and incident searches only ever set
            // their own flags to true.
            ClearHighlights();
            int on = 0;
            // The step is 25, or a fiftieth of the total when that total exceeds 1000, and it is
            // passed down together with the shared counter on.
            int frequency = 25;
            int total = 0;
            foreach (EventProcess3 procLines in EventProcess3List)
            {
                total += procLines.GetLineCount();
            }
            if (total > 1000)
                frequency = total / 50;
            foreach (var evProcess in EventProcess3List)
            {
                evProcess.SearchFor3(searchString, worker, ref on, frequency);
            }
        }

        /// <summary>
        /// Only the stored references change and nothing is re-parsed; visibility follows from the
        /// new Filters the next time it is read.
        /// </summary>
        public void UpdateFilters(Filters filters)
        {
            _filters = filters;

            if (EventProcess3List != null)
            {
                foreach (var eventProcess in EventProcess3List)
                {
                    eventProcess.UpdateFilters(filters);
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first process whose ProcessId equals the given PID, or
        /// null.
        /// </summary>
        private EventProcess3? FindEventProcess3ByPID(long processId)
        {
            foreach (EventProcess3 eventProcess in EventProcess3List)
            {
                if (eventProcess.ProcessId == processId)
                {
                    return eventProcess;
                }
            }
            return null;
        }
    }
}
