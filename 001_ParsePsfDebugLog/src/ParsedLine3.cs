/*
 * Parses one normalized log line into a file line index, a timestamp, a bracketed PID, an optional
 * module letter with instance, an optional sub-instance and free detail text. Fields are read in
 * order from a split of at most six parts, and the first field that cannot be read stops parsing.
 * A bad field among the first three marks the line invalid. A field without a bracket where an
 * instance or sub-instance is expected starts the detail and ends parsing as a valid line.
 * SearchFor3 sets or clears the highlight on every call, so each search replaces the previous
 * result.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    internal class ParsedLine3
    {
        public bool IsInvalid { get; internal set; } = false;
        public long FileLineIndex { get; internal set; }
        public double Timestamp { get; internal set; }
        public long PID { get; internal set; }
        public long Instance { get; internal set; }
        public string Module { get; internal set; } = string.Empty;
        /// <summary>
        /// -1 marks a line that has no fifth field.
        /// </summary>
        public long SubInstance { get; internal set; } = -1;
        public string Detail { get; internal set; } = "";
        public string GetModuleAndSubInstance
        {
            get
            {
                // Example: "F 3", or "F -1" without a sub-instance field.
                return Module + " " + SubInstance.ToString();
            }
        }

        private bool _Highlight = false;
        public bool IsHighlighted { get { return _Highlight; } }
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

        internal ParsedLine3(string inputLine)
        {
            try
            {
                char[] delimitors = [' ', '\t'];
                // With at most six parts, the sixth keeps the rest of the line including its inner
                // spaces. "7 1.25 [100] [F3] [2] Open a b" splits into "7", "1.25", "[100]",
                // "[F3]", "[2]" and "Open a b".
                string[] split = inputLine.Split(delimitors, 6, StringSplitOptions.RemoveEmptyEntries);
                // Fewer than four fields marks the line invalid and leaves Detail empty.
                if (split.Length > 3)
                {
                    try
                    {
                        FileLineIndex = Convert.ToInt64(split[0]);
                    }
                    catch
                    {
                        FileLineIndex = 0;
                        IsInvalid = true;
                        Detail = inputLine;
                        return;
                    }
                    try
                    {
                        // The invariant culture makes "1.25" read as 1.25 whatever the user's
                        // locale is.
                        Timestamp = Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        Timestamp = 0;
                        IsInvalid = true;
                        Detail = inputLine;
                        return;
                    }
                    try
                    {
                        PID = -1;
                        // The PID field needs at least a bracket pair around one digit. "[1234]"
                        // yields 1234 once its first and last characters are dropped.
                        if (split[2].Length < 3)
                        {
                            IsInvalid = true;
                            Detail = inputLine;
                            return;
                        }
                        if (split[2][0] == '[')
                        {
                            PID = Convert.ToInt64(split[2].Substring(1, (split[2].Length - 2)));
                        }
                        else
                        {
                            IsInvalid = true;
                            Detail = inputLine;
                            return;
                        }
                    }
                    catch
                    {
                        PID = 0;
                        IsInvalid = true;
                        Detail = inputLine;
                        return;
                    }

                    if (split.Length >= 4)
                    {
                        try
                        {
                            // A field 1 or 2 characters long without a bracket begins the detail
                            // text, like any field without a bracket.
                            if (split[3].Length >= 3 || split[3][0] != '[')
                            {
                                if (split[3][0] == '[')
                                {
                                    // "[F3]" gives Module "F" and Instance 3, while "[3]" gives
                                    // Instance 3 and leaves Module empty.
                                    if (char.IsLetter(split[3][1]))
                                    {
                                        Module = split[3].Substring(1, 1);
                                        Instance = Convert.ToInt64(split[3].Substring(2, (split[3].Length - 3)));
                                    }
                                    else
                                    {
                                        Instance = Convert.ToInt64(split[3].Substring(1, (split[3].Length - 2)));
                                    }
                                }
                                else
                                {
                                    // A line that returns here keeps IsInvalid false and skips the
                                    // NonPsf step, so its Module stays empty.
                                    Instance = 0;
                                    Detail = split[3];
                                    for (int i = 4; i < split.Length; i++)
                                    {
                                        Detail = Detail + " " + split[i];
                                    }
                                    return;
                                }
                            }
                        }
                        catch
                        {
                            // A bracketed field whose number fails to convert, such as "[Fx]",
                            // makes the line invalid, with the detail taken from this field
                            // onward.
                            IsInvalid = true;
                            Instance = 0;
                            Detail = split[3];
                            for (int i = 4; i < split.Length; i++)
                            {
                                Detail = Detail + " " + split[i];
                            }
                            return;
                        }
                    }
                    else
                    {
                        IsInvalid = true;
                        Detail = inputLine;
                        return;
                    }
                    if (split.Length >= 5)
                    {
                        try
                        {
                            if (split[4].Length >= 3 || split[4][0] != '[')
                            {
                                if (split[4][0] == '[')
                                {
                                    if (char.IsLetter(split[4][1]))
                                    {
                                        // A letter in the sub-instance field is skipped and not
                                        // stored, so "[a2]" gives 2.
                                        SubInstance = Convert.ToInt64(split[4].Substring(2, (split[4].Length - 3)));
                                    }
                                    else
                                    {
                                        SubInstance = Convert.ToInt64(split[4].Substring(1, (split[4].Length - 2)));
                                    }
                                }
                                else
                                {
                                    SubInstance = 0;
                                    Detail = split[4];
                                    for (int i = 5; i < split.Length; i++)
                                    {
                                        Detail = Detail + " " + split[i];
                                    }
                                    return;
                                }
                            }
                        }
                        catch
                        {
                            IsInvalid = true;
                            // The failed field was the sub-instance, so it is reset to 0.
                            SubInstance = 0;
                            Detail = split[4];
                            for (int i = 5; i < split.Length; i++)
                            {
                                Detail = Detail + " " + split[i];
                            }
                            return;
                        }
                    }
                    if (split.Length >= 6)
                    {
                        // Detail is still empty at this point, so this simply assigns the sixth
                        // field.
                        Detail = Detail + split[5];
                        for (int i = 6; i < split.Length; i++)
                        {
                            Detail = Detail + " " + split[i];
                        }
                    }
                    // Lines parsed to the end with no module letter and instance 0 are tagged
                    // "NonPsf".
                    if ((Module == string.Empty) && (Instance == 0))
                    {
                        Module = "NonPsf";
                    }
                }
                else
                {
                    IsInvalid = true;
                }
            }
            catch
            {
                IsInvalid = true;
            }
        }
        public void ClearHighlights()
        {
            _Highlight = false;
        }
        public int GetSearchCount()
        {
            int count = 0;
            if (_Highlight)
                count++;
            return count;
        }
        public bool SearchFor3(string searchString, BackgroundWorker worker, ref int on, int frequency)
        {
            // PID and Instance must equal the search string exactly, while the detail check is a
            // case-insensitive substring test.
            if (searchString.Equals(PID.ToString()))
            {
                _Highlight = true;
            }
            else if (searchString.Equals(Instance.ToString()))
            {
                _Highlight = true;
            }
            else if (Detail.ToLower().Contains(searchString.ToLower()))
            {
                _Highlight = true;
            }
            else
            {
                // No match clears an earlier highlight, so the flag always reflects the latest
                // search.
                _Highlight = false;
            }
            return _Highlight;
        }
    }
}
