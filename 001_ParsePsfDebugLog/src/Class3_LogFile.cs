/*
 * Reads a debug log file line by line and builds the tree the views use. Each valid line goes to
 * the process with its PID, which files it under an incident, while lines that fail to parse are
 * kept in BadLines. During loading it records which module letters appeared and reports progress
 * to an optional BackgroundWorker. Afterwards it passes search, highlight clearing and filter
 * changes down to every process, which passes them on to its incidents and lines. The same Filters
 * object is handed to every process created here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace ParsePsfDebugLog
{
    class Class3_LogFile
    {
        public List<Class3_Process> Class3_ProcessList { get; set; } = new List<Class3_Process>();
        public List<Class3_ParsedLine> BadLines { get; set; } = new List<Class3_ParsedLine>();
        public int TotalLineCount { get; set; } = 0;
        private Filters _filters;
        /// <summary>
        /// Set during loading when any valid line carries the matching module letter. "F" and "M"
        /// both set HasAny_MfrFrf, and "NonPsf" lines set none.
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

        public Class3_LogFile(string filePath, BackgroundWorker worker, Filters filters)
        {
            Class3_ProcessList.Clear();
            BadLines.Clear();
            _filters= filters;
            long progress = 0;
            long SnapAt = 0;
            // Progress is reported each time about SnapDiff characters have been read: every 2000
            // for files up to 20000 bytes, otherwise every hundredth of the file. Example: a
            // 500000-byte file reports about every 5000 characters.
            long SnapDiff = 2000;
            long length = new FileInfo(filePath).Length;
            if (length > 20000)
            {
                SnapDiff = length / 100;
            }

            TotalLineCount = 0;
            // File.ReadLines yields one line at a time, so the whole file is never held at once.
            // Empty lines are skipped and not counted in TotalLineCount.
            foreach (string inputLine in File.ReadLines(filePath))
            {
                // Any exception while handling a line is caught and discarded, and reading goes on
                // with the next line.
                try
                {
                    if (inputLine != null && inputLine.Length > 0)
                    {
                        ++TotalLineCount;
                        //Handle blank space in Module (Process First)
                        string ModifiedLine = inputLine.Replace("[ ", "[").Replace("[\t", "[").Replace("]", "] ");
                        Class3_ParsedLine ParsedLine = new Class3_ParsedLine(ModifiedLine);
                        if (ParsedLine != null)
                        {
                            if (ParsedLine.IsInvalid)
                            {
                                BadLines.Add(ParsedLine);
                                HasAny_BadLines = true;
                            }
                            else
                            {
                                // Processes are matched by PID with a linear search and kept in
                                // order of first appearance.
                                Class3_Process process = FindClass3_ProcessByPID(ParsedLine.PID);
                                if (process == null)
                                {
                                    process = new Class3_Process(ParsedLine.PID, filters);
                                    Class3_ProcessList.Add(process);
                                }
                                process.AddClass3_ParsedLine(ParsedLine);
                                switch(ParsedLine.Module)
                                {
                                    case "l":
                                        HasAny_Launcher = true;
                                        break;
                                    case "x":
                                        HasAny_PsfFtaCom = true;
                                        break;
                                    case "r":
                                        HasAny_runtime = true;
                                        break;
                                    case "F":
                                    case "M":
                                        HasAny_MfrFrf = true;
                                        break;
                                    case "R":
                                        HasAny_Registry = true;
                                        break;
                                    case "E":
                                        HasAny_EnvVar = true;
                                        break;
                                    case "D":
                                        HasAny_DynDll = true;
                                        break; 
                                    case "C":
                                        HasAny_Com = true;
                                        break;

                                }
                            }
                        }
                    }
                    if (worker != null)
                    {
                        // Progress counts the characters of each line without its line terminator,
                        // measured against the file length in bytes, so the figure can stay below
                        // 100 until the final report after the loop.
                        progress += inputLine.Length;
                        SnapAt += inputLine.Length;
                        if (SnapAt >= SnapDiff)
                        {
                            // Integer division, so the percent is truncated. For example
                            // progress 5000 and length 20000 gives 25.
                            worker.ReportProgress((int)(progress * 100 / length));
                            // SnapAt becomes what is left of progress past its last multiple of
                            // SnapDiff. Example: progress 1230 with SnapDiff 500 gives inSnapDiff
                            // 2 and SnapAt 230.
                            long inSnapDiff = progress / SnapDiff;
                            SnapAt = progress - (inSnapDiff * SnapDiff);
                        }
                    }
                }
                catch
                {

                }
            }
            if (worker != null)
            {
                // When a worker is given, loading always ends with a report of 100, whatever the
                // last computed percent was.
                worker.ReportProgress(100);
            }
        }
        
        public void ClearHighlights()
        {
            foreach (Class3_Process process in Class3_ProcessList)
            {
                process.ClearHighlights();
            }
        }
        /// <summary>
        /// Adds up each process's GetLineCount, which counts incidents rather than parsed lines.
        /// </summary>
        public int GetLineCount()
        {
            int Count = 0;
            foreach (Class3_Process process in Class3_ProcessList)
            {
                Count += process.GetLineCount();
            }
            return Count;
        }
        public int GetSearchCount()
        {
            int Count = 0;
            foreach (Class3_Process process in Class3_ProcessList)
            {
                Count += process.GetSearchCount();
            }
            return Count;
        }

        /// <summary>
        /// Old highlights are cleared first, because the search below only sets them. frequency
        /// starts at 25 and becomes a fiftieth of the total when the total is above 1000; for
        /// example, 5000 gives 100. The shared counter on is passed by reference through every
        /// process.
        /// </summary>
        public void SearchFor3(string searchString, BackgroundWorker worker)
        {
            ClearHighlights();

            // Find total number of lines
            int on = 0;
            int frequency = 25; // Update progress every 5 or 10... or 25? 5 to 50 are barely human distinquishable.
            int lineCount = 0;
            foreach (Class3_Process process in Class3_ProcessList)
            {
                lineCount += process.GetLineCount();
            }
            if(lineCount > 1000)
            {
                frequency = lineCount / 50; // % complete steps of 2%
            }

            foreach (Class3_Process process in Class3_ProcessList)
            {
                process.SearchFor3(searchString, worker, ref on, frequency);
            }
        }

        /// <summary>
        /// Stores the new Filters and hands the same object to every process, which passes it to
        /// its incidents.
        /// </summary>
        public void UpdateFilters(Filters filters)
        {
            _filters = filters;
            if(Class3_ProcessList != null)
            {
                foreach (Class3_Process process in Class3_ProcessList)
                {
                    process.UpdateFilters(filters);
                }
            }
        }

        /// <summary>
        /// Returns the first process with this PID, or null when none has been seen yet.
        /// </summary>
        private Class3_Process FindClass3_ProcessByPID(long processId)
        {
            foreach (Class3_Process process in Class3_ProcessList)
            {
                if (process.ProcessId == processId)
                {
                    return process;
                }
            }
            return null;
        }
    }
}
