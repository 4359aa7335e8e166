/*
 * Parses one log line into its fields: a file line index, a timestamp, a bracketed process id, a
 * bracketed module letter with instance number, an optional bracketed sub-instance, and the
 * remaining text as Detail. The line is split on spaces and tabs into at most six fields, and the
 * last field holds the rest of the line. A field that does not convert marks the line invalid and
 * stops parsing, keeping the raw or remaining text in Detail. Each line also holds a search
 * highlight that SearchFor3 sets or resets.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ParsePsfDebugLog
{
    class Class3_ParsedLine
    {
        public bool IsInvalid { get; internal set; } = false;
        public long FileLineIndex { get; internal set; }
        public double Timestamp { get; internal set; }
        public long PID { get; internal set; }
        public long Instance { get; internal set; }
        public string Module { get; internal set; } = string.Empty;
        /// <summary>
        /// Stays -1 when no sub-instance field is read; a field that fails to convert sets it to 0.
        /// </summary>
        public long SubInstance { get; internal set; } = -1;
        public string GetModuleAndSubInstance {
            get 
            { 
                // Example: Module "r" with SubInstance 3 gives "r 3"; with no sub-instance read it
                // gives "r -1".
                return this.Module + " " + this.SubInstance.ToString();
            } 
        }

        public string Detail { get; internal set; } = "";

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

        public Class3_ParsedLine(string inputLine)
        {
            try
            {
                char[] delimiters = new char[] { ' ', '\t' };
                // RemoveEmptyEntries drops the gaps left by runs of spaces or tabs. With a limit
                // of 6, the sixth element keeps the rest of the line, inner spaces included.
                string[] splitInput = inputLine.Split(delimiters, 6, StringSplitOptions.RemoveEmptyEntries);
                // Four or more fields are needed; shorter lines are marked invalid and keep their
                // text in Detail.
                if (splitInput.Length > 3) // Its at least mostly formatted right
                {
                    // FileLine
                    try
                    {
                        FileLineIndex = Convert.ToInt64(splitInput[0]);
                    }
                    catch
                    {
                        FileLineIndex = 0;
                        IsInvalid = true;
                        this.Detail = inputLine;
                        return;
                    }
                    // Timestamp
                    try
                    {
                        // Invariant culture makes a "." decimal point parse the same under any
                        // regional setting. Example: "12.345" becomes 12.345.
                        this.Timestamp = Convert.ToDouble(splitInput[1], CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        this.Timestamp = 0;
                        IsInvalid = true;
                        this.Detail = inputLine;
                        return;
                    }
                    // ProcessID        
                    try
                    {
                        PID = -1;
                        if (splitInput[2].Length >= 3)
                        {
                            if (splitInput[2][0] == '[')
                            {
                                // Drops the first and last characters, so "[1234]" gives 1234. A
                                // field that does not start with "[" or is shorter than three
                                // characters marks the line invalid.
                                PID = Convert.ToInt64(splitInput[2].Substring(1, splitInput[2].Length - 2));
                            }
                            else
                            {
                                this.IsInvalid = true;
                                this.Detail = inputLine;
                                return;
                            }
                        }
                        else
                        {
                            this.IsInvalid = true;
                            this.Detail = inputLine;
                            return;
                        }
                    }
                    catch 
                    {
                        PID = 0;
                        IsInvalid = true;
                        this.Detail = inputLine;
                        return;
                    }
                    if (splitInput.Length >= 4)
                    {
                        // Module
                        // Module Instance
                        try
                        {
                            // The block runs for a field of three or more characters, or for any
                            // field not starting with "["; a shorter field that starts with "["
                            // leaves Module and Instance unset, and parsing continues.
                            if (splitInput[3].Length >= 3 || splitInput[3][0] != '[')
                            {
                                if (splitInput[3][0] == '[')
                                {
                                    if (Char.IsLetter(splitInput[3][1]))
                                    /// Split second character from letter if it is present.
                                    /// Multiple submodules combined in same log, but will be summarized in short log.  
                                    {
                                        // Example: "[r12]" gives Module "r" and Instance from
                                        // Substring(2, 2), that is 12. Without a letter, "[12]"
                                        // gives Instance 12 and Module stays empty.
                                        Module = splitInput[3].Substring(1, 1);
                                        Instance = Convert.ToInt64(splitInput[3].Substring(2, splitInput[3].Length - 3));
                                    }
                                    else
                                    {
                                        Instance = Convert.ToInt64(splitInput[3].Substring(1, splitInput[3].Length - 2));
                                    }
                                }
                                else
                                {
                                    // A field not in brackets starts free text. It and all later
                                    // fields become Detail, the line stays valid, and Module keeps
                                    // its empty value.
                                    Instance = 0;
                                    this.Detail = splitInput[3];
                                    for (int i = 4; i < splitInput.Length; ++i)
                                    {
                                        this.Detail += " " + splitInput[i];
                                    }
                                    return;
                                }
                            }
                        }
                        catch
                        {
                            // Reached when the instance digits do not convert, as in "[rX]". The
                            // line is marked invalid, and Detail holds this field and all the
                            // fields after it.
                            IsInvalid = true;
                            this.Instance = 0;
                            this.Detail = splitInput[3];
                            for (int i = 4; i < splitInput.Length; ++i)
                            {
                                this.Detail += " " + splitInput[i];
                            }
                            return;
                        }
                    }
                    else
                    {
                        IsInvalid = true;
                        this.Detail = inputLine;
                        return;
                    }
                    if (splitInput.Length >= 5)
                    {
                        //SubInstance Letter + Instance
                        try
                        {
                            // Follows the same rules as the module field, but any letter is
                            // dropped and only the number is kept. Example: "[a7]" and "[7]" both
                            // give SubInstance 7.
                            if (splitInput[4].Length >= 3 || splitInput[4][0] != '[')
                            {
                                if (splitInput[4][0] == '[')
                                {
                                    if (Char.IsLetter(splitInput[4][1]))
                                    /// Split second character from letter if it is present.
                                    /// Multiple submodules combined in same log, but will be summarized in short log.  
                                    {
                                        SubInstance = Convert.ToInt64(splitInput[4].Substring(2, splitInput[4].Length - 3));
                                    }
                                    else
                                    {
                                        SubInstance = Convert.ToInt64(splitInput[4].Substring(1, splitInput[4].Length - 2));
                                    }
                                }
                                else
                                {
                                    // As with the module field, unbracketed text here starts
                                    // Detail and ends parsing, with SubInstance set to 0.
                                    SubInstance = 0;
                                    this.Detail = splitInput[4];
                                    for (int i = 5; i < splitInput.Length; ++i)
                                    {
                                        this.Detail += " " + splitInput[i];
                                    }
                                    return;
                                }
                            }
                        }
                        catch
                        {
                            IsInvalid = true;
                            // A bad sub-instance is reset to 0, and the line is invalid.
                            this.SubInstance = 0;
                            this.Detail = splitInput[4];
                            for (int i = 5; i < splitInput.Length; ++i)
                            {
                                this.Detail += " " + splitInput[i];
                            }
                            return;
                        }
                    }
                    if (splitInput.Length >= 6) // Something, unexpected is at the end of the line.(Like a carriage return, not a line feed)
                    {
                        // Detail is still empty at this point, so it becomes exactly the sixth
                        // field: the rest of the line after the sub-instance.
                        this.Detail += splitInput[5];
                        for (int i = 6; i < splitInput.Length; ++i)
                        {
                            this.Detail += " " + splitInput[i];
                        }
                    }
                    // A line without a module letter whose instance is 0, such as one with "[0]"
                    // in the module field, gets the module name "NonPsf" instead of an empty one.
                    if (this.Module == string.Empty && this.Instance == 0) // 101 lines, have no module or incident number associated.
                    {
                        this.Module = "NonPsf"; // Not sure what these are, catch them in the MfrFrf tab (Was RMfrFrf)
                    }
                }
                else
                {
                    IsInvalid = true;
                    this.Detail = inputLine;
                }
            }
            catch
            {
                // Any other exception marks the line invalid; Detail keeps whatever was set before
                // the failure.
                this.IsInvalid = true;
            }
        }
        public void ClearHighlights()
        {
            _Highlight = false;
        }
        /// <summary>
        /// Returns 1 when this line is highlighted, otherwise 0.
        /// </summary>
        public int GetSearchCount()
        {
            int Count = 0;
            if (_Highlight) ++Count;
            return Count;
        }

        /// <summary>
        /// Matches the PID or the Instance as exact decimal strings, otherwise looks for the search
        /// text in Detail ignoring case. Unlike the outer levels, a line is reset to unhighlighted
        /// when nothing matches. Example: searching "12" highlights a line with Instance 12, and
        /// also a line with Instance 5 whose Detail contains "x12y".
        /// </summary>
        public bool SearchFor3(string searchString, BackgroundWorker worker, ref int on, int frequency)
        {
            if (searchString.Equals(this.PID.ToString()))
            {
                _Highlight = true;
            }
            else if (searchString.Equals(this.Instance.ToString()))
            {
                _Highlight = true;
            }
            else if (this.Detail.ToLower().Contains(searchString.ToLower()))
            {
                _Highlight = true;
            }
            else
            {
                _Highlight = false;
            }
            return _Highlight;
        }
    }
}
