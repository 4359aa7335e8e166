/*
 * Tests the PSF debug log readers. Class3_LogFile and the EventClass3 loader group parsed lines by
 * process id and module incident, keep lines they cannot parse, set flags for the modules seen,
 * report progress and search. Class3_ParsedLine, ParsedLine3 and LineEntry split single lines into
 * their fields. WriteLog puts the lines in a temp file so each loader reads from disk.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace ParsePsfDebugLog.Tests
{
    public class LogFileTests
    {
        /// <summary>
        /// Tab-separated lines of number, time, [pid], [module letter and instance], [sub-instance]
        /// and detail. The empty line, the line with no fields and the one with a non-numeric line
        /// number cover the bad cases, and process 200 sits between lines of process 100.
        /// </summary>
        private static readonly string[] SampleLines =
        {
            "1\t0.100\t[100] [l1] g_CurrentExecutable=C:\\App\\app.exe\t",
            "2\t0.200\t[100] [F2] [1] CreateFileW C:\\Data\\file.txt",
            "3\t0.300\t[100] [F2] [2] Result OK",
            "",
            "4\t0.400\t[200] [R3] [1] RegOpenKey HKCU\\Software",
            "5\t0.500\t[100] [E4] [1] GetEnvironmentVariable PATH",
            "6\t0.600\t[100] [R2] [1] RegQueryValue Setting",
            "bad line",
            "x\t0.700\t[100] [F9] not a line number",
        };

        private static string WriteLog(IEnumerable<string> lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void Load_GroupsByPidAndModuleInstance_KeepsBadLinesAndSetsModuleFlags()
        {
            Class3_LogFile log = new Class3_LogFile(WriteLog(SampleLines), null, new Filters());

            // There are nine entries but only eight counted lines, because the empty one is not
            // counted.
            Assert.Equal(8, log.TotalLineCount);
            Assert.Equal(new long[] { 100, 200 }, log.Class3_ProcessList.Select(p => p.ProcessId));
            Class3_Process process = log.Class3_ProcessList[0];
            Assert.Equal("C:\\App\\app.exe", process.ProcessPath);
            // Incidents keep first-seen order within a process, and both lines of F2 join one
            // incident.
            Assert.Equal(new[] { "l1", "F2", "E4", "R2" }, process.EventIncidents3List.Select(i => i.Module + i.Incident));
            Assert.Equal(2, process.EventIncidents3List[1].Class3_ParsedLineList.Count);

            Assert.Equal(2, log.BadLines.Count);
            Assert.Equal("bad line", log.BadLines[0].Detail);
            // The unsplittable line keeps its whole text as Detail; the line with a bad number
            // keeps at least its text.
            Assert.Contains("not a line number", log.BadLines[1].Detail);
            Assert.True(log.HasAny_BadLines);
            // E and F are met only after the first incident of process 100 (module l).
            Assert.True(log.HasAny_Launcher && log.HasAny_MfrFrf && log.HasAny_EnvVar && log.HasAny_Registry);
            Assert.False(log.HasAny_Com || log.HasAny_DynDll || log.HasAny_PsfFtaCom || log.HasAny_runtime);

            // EventClass3 loads the same file and must set the same module flags.
            EventClass3 older = new EventClass3(WriteLog(SampleLines), null, new Filters());
            Assert.True(older.HasAny_MfrFrf && older.HasAny_EnvVar && older.HasAny_Registry);
        }

        [Fact]
        public void Load_ReportsProgressAsPercent()
        {
            // 400 lines give the loader room for many progress reports along the way.
            List<string> lines = Enumerable.Range(1, 400).Select(i => i + "\t0.1\t[100] [F1] [1] CreateFileW C:\\Data\\file" + i + ".txt").ToList();
            List<int> reports = new List<int>();
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) => reports.Add(e.ProgressPercentage);

            // The worker is never started with RunWorkerAsync, so its ProgressChanged handler runs
            // during this constructor call and reports is complete when it returns.
            new Class3_LogFile(WriteLog(lines), worker, new Filters());

            Assert.True(reports.Count > 10);
            Assert.All(reports, percent => Assert.InRange(percent, 0, 100));
            Assert.Equal(100, reports.Last());
        }

        [Fact]
        public void Search_MatchesDetailIgnoringCase_ExactPidOrIncident_AndClears()
        {
            Class3_LogFile log = new Class3_LogFile(WriteLog(SampleLines), null, new Filters());

            log.SearchFor3("createfilew", null);
            Assert.Equal(1, log.GetSearchCount());
            Assert.True(log.Class3_ProcessList[0].EventIncidents3List[1].Class3_ParsedLineList[0].IsHighlighted);
            Assert.False(log.Class3_ProcessList[1].IsHighlighted);

            // A number matches a process id only when it is equal: 200 finds process 200, while 20
            // below finds nothing.
            log.SearchFor3("200", null);
            Assert.Equal(1, log.GetSearchCount());
            Assert.True(log.Class3_ProcessList[1].IsHighlighted);

            log.SearchFor3("20", null);
            Assert.Equal(0, log.GetSearchCount());

            // The value 2 matches by exact incident number and gives three hits in this sample.
            log.SearchFor3("2", null);
            Assert.Equal(3, log.GetSearchCount());

            log.ClearHighlights();
            Assert.Equal(0, log.GetSearchCount());
            Assert.False(log.Class3_ProcessList[0].IsHighlighted);
        }

        [Fact]
        public void ParsedLine_SplitsModuleLetterAndMarksLinesWithoutModuleAsNonPsf()
        {
            // Fields are split on spaces here; the bracket after the pid gives module F and
            // instance 12.
            Class3_ParsedLine line = new Class3_ParsedLine("5 0.1 [100] [F12] [3] CreateFileW a.txt");
            Assert.False(line.IsInvalid);
            Assert.Equal(("F", 12L, 3L, "CreateFileW a.txt"), (line.Module, line.Instance, line.SubInstance, line.Detail));

            // A bracket holding only a number has no module letter, so the line is marked NonPsf.
            Class3_ParsedLine plain = new Class3_ParsedLine("6 0.2 [100] [0] [0] plain text");
            Assert.Equal("NonPsf", plain.Module);

            Assert.True(new Class3_ParsedLine("7 0.3 100 [F1] text").IsInvalid);

            // A short first word of the detail is kept, after the module or right after the PID.
            Assert.Equal("ab rest", new Class3_ParsedLine("8 0.4 [100] [F2] ab rest").Detail);
            Class3_ParsedLine afterPid = new Class3_ParsedLine("9 0.4 [100] ab [7] rest");
            // When the word after the pid is not bracketed, the rest of the line is the detail and
            // SubInstance stays -1.
            Assert.Equal(("ab [7] rest", -1L), (afterPid.Detail, afterPid.SubInstance));
            Assert.Equal("ab rest", new ParsedLine3("8 0.4 [100] [F2] ab rest").Detail);
        }

        [Fact]
        public void LineEntry_SplitsInstanceAfterOptionalModuleLetterAndSubInstance()
        {
            // Instance and sub-instance may share one word, and the inner spacing of the detail is
            // kept.
            LineEntry joined = new LineEntry("12 0.5 [100] [3][7] hello  world");
            Assert.Equal((100, 3, 7, "hello  world"), (joined.PID, joined.Instance, joined.SubInstance, joined.Detail));

            LineEntry spaced = new LineEntry("12 0.5 [100] [3] [7] hello");
            Assert.Equal((3, 7), (spaced.Instance, spaced.SubInstance));
            Assert.Equal("hello", spaced.Detail.Trim());

            LineEntry lettered = new LineEntry("13 0.6 [100] [F2] [1] CreateFileW a.txt");
            // A module letter before the instance is dropped, so only the number 2 remains.
            Assert.Equal((2, 1), (lettered.Instance, lettered.SubInstance));

            Assert.True(new LineEntry("12 0.5 [100]").IsInvalid);

            // A bracket that holds no number is not read as a sub-instance and stays in the
            // detail.
            Assert.Equal("[Error] text", new LineEntry("14 0.7 [100] [3] [Error] text").Detail);
            Assert.Equal("ab rest", new LineEntry("15 0.8 [100] ab rest").Detail);
        }
    }
}
