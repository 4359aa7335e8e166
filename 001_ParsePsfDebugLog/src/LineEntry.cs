using System;
using System.Globalization;

namespace ParsePsfDebugLog {
   /// <summary>
   /// One parsed log line. The raw text is always kept in line, even when the line is invalid or
   /// null.
   /// </summary>
   public class LineEntry {
      public int Index { get; internal set; }
      public double Timestamp { get; internal set; }
      public int PID { get; internal set; }
      public int Instance { get; internal set; }
      public bool IsInvalid { get; internal set; } = false;
      public int SubInstance { get; internal set; } = -1;
      public string Detail { get; internal set; }
      public string line { get; internal set; }

      /// <summary>
      /// Only this property has a public setter, so callers can mark or clear search matches.
      /// </summary>
      public bool HighlightForSearch { get; set; } = false;

      internal LineEntry(string inputLine) {
         line = inputLine;

         if (inputLine != null) {
            char[] fieldDelimiters = {' ', '\t'};
            // Splitting into at most five pieces keeps everything after the fourth field, inner
            // spacing included, in fields[4]. For example, "12 0.5 [100] [3][7] hello  world"
            // gives "12", "0.5", "[100]", "[3][7]" and "hello  world".
            string[] fields = inputLine.Split(fieldDelimiters, 5, StringSplitOptions.RemoveEmptyEntries);

            // Lines with fewer than four fields are flagged invalid, and the numeric properties
            // keep their defaults.
            if (fields.Length > 3) {
               // Grab the index of this line as recorded by DebugView
               try {
                  Index = Convert.ToInt32(fields[0]);
               } catch {
                  Index = 0;
               }

               // Grab the timestamp
               try {
                  Timestamp = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
               } catch {
                  Timestamp = 0;
               }

               // Brackets are removed from the PID.
               try {
                  // -1 means the PID field was malformed and the line is flagged invalid. 0 means
                  // the bracketed text was not a number.
                  PID = -1;
                  if (fields[2].Length >= 3) {
                     if (fields[2][0] == '[')
                        PID = Convert.ToInt32(fields[2].Substring(1, fields[2].Length - 2));
                     else
                        IsInvalid = true;
                  } else
                     IsInvalid = true;

               } catch {
                  PID = 0;
               }

               // i is the first field that becomes Detail. It is 4 normally, and 3 when fields[3]
               // is not an instance bracket or has been replaced by leftover text.
               int i = 4;
               // Instance id follows the PID
               try {
                  Instance = -1;
                  SubInstance = -1;
                  if (fields[3].Length >= 3 || fields[3][0] != '[') {
                     if (fields[3][0] == '[') {
                        int closeBracket;
                        int mainInstance = -1;
                        int subInstance = -1;

                        closeBracket = fields[3].IndexOf(']');
                        if ((closeBracket > 0) && closeBracket < fields[3].Length) {
                           try {
                              // A module letter may lead the number, as in "[F2]".
                              int start = Char.IsLetter(fields[3][1]) ? 2 : 1;
                              mainInstance = Convert.ToInt32(fields[3].Substring(start, closeBracket - start));
                           } catch {
                           }

                           if (closeBracket != fields[3].Length - 1) {
                              string sub = fields[3].Substring(closeBracket + 1);
                              if (sub[0] == '[') {
                                 int closeBracketSub = sub.IndexOf(']');
                                 if (closeBracketSub > 0 && closeBracketSub < sub.Length) {
                                    subInstance = Convert.ToInt32(sub.Substring(1, closeBracketSub - 1));
                                    Instance = mainInstance;
                                    SubInstance = subInstance;

                                    if (closeBracketSub != sub.Length - 1) {
                                       // Anything after the 2nd closing bracket is also detail
                                       // in this case, just insert that in the front of that placeholder field so it is combined with details down the line
                                       string postSubBracketDetail = sub.Substring(closeBracketSub + 1);
                                       if (fields.Length == 4) {
                                          // There is no overflow field just yet, so just use one of the two pre-split fields
                                          fields[3] = postSubBracketDetail;
                                          // With only four fields there is no fields[4] to prepend
                                          // to, so the leftover text takes over fields[3] and
                                          // Detail starts there.
                                          i = 3;
                                       } else {
                                          // Otherwise, we have a combined overflow field. Just put this value in the front of that one.
                                          fields[4] = postSubBracketDetail + " " + fields[4];
                                       }
                                    }

                                 } else {
                                    // Syntax error, keep only the main instance
                                    Instance = mainInstance;
                                 }
                              } else {
                                 // No subInstance bracket, just put what we found back into the stream, without grabbing the primary bracket
                                 Instance = mainInstance;
                                 if (fields.Length == 4) {
                                    fields[3] = sub;
                                    i = 3;
                                 } else {
                                    fields[4] = sub + " " + fields[4];
                                 }
                              }
                           } else {
                              // This was just an instance bracket
                              Instance = mainInstance;
                           }
                        }
                     } else {
                        // fields[3] has no opening bracket, so it is treated as the start of the
                        // detail text rather than an instance id.
                        i = 3;
                     }
                  }
               } catch {
                  // 0 marks a failure while reading the brackets, unlike -1, which means no
                  // instance was found.
                  Instance = 0;
               }


               try {
                  Detail = "";
                  // A bracket opening the detail field is read as the sub-instance, so "[3] [7]
                  // text" yields Instance 3 and SubInstance 7.
                  if (fields[i][0] == '[') {
                     int instanceClosingBracket = fields[i].IndexOf(']');
                     // A bracket holding no number, such as "[Error]", stays in the detail.
                     if (instanceClosingBracket > 0 && instanceClosingBracket < fields[i].Length && Int32.TryParse(fields[i].Substring(1, instanceClosingBracket - 1), out int subValue)) {
                        SubInstance = subValue;
                        if (instanceClosingBracket != fields[i].Length - 1) {
                           fields[i] = fields[i].Substring(instanceClosingBracket + 1);
                        } else {
                           fields[i] = "";
                        }
                     }
                  }

                  // Pieces are rejoined with single spaces. Splitting has already collapsed runs
                  // of spaces or tabs between the first fields.
                  for (int j = i; j < fields.Length; j++) {
                     if (j > i)
                        Detail += " ";
                     Detail += fields[j];
                  }
               } catch {
               }
            } else
               IsInvalid = true;
         }
      }
   }
}
