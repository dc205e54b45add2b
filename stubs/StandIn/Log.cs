// Stand-in for Unity's console: every log line is printed to stdout and kept.
using System;
using System.Collections.Generic;

namespace StandIn
{
    /// <summary>
    /// The console. Lines are "message", "Warning: message", "Error: message" or "Exception: ...".
    /// </summary>
    public static class Log
    {
        /// <summary>Every line logged since the last reset.</summary>
        public static readonly List<string> Lines = new List<string>();

        /// <summary>Every exception reported (thrown in messages, coroutines, callbacks) since the last reset.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static void Write(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }

        internal static void Clear()
        {
            Lines.Clear();
            Exceptions.Clear();
        }
    }
}
