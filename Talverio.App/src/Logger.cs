/*
 * Static logger used across the app. Log drops statements below Level, formats the rest with
 * String.Format and writes them to the trace listeners. While debugging is enabled, it also keeps
 * each statement in memory and passes it to the debug window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talverio.App.Gui;

namespace Talverio.App {
    /// <summary>
    /// Ordered from the most verbose to the most severe, as Logger compares them.
    /// </summary>
    public enum LogLevel { Trace, Debug, Info, Warn, Error }

    public class Logger
    {
        /// <summary>
        /// Trace is the lowest level, so by default every statement passes the filter.
        /// </summary>
        public static LogLevel Level = LogLevel.Trace;
        /// <summary>
        /// Only Log adds to this list, and only while debugging is enabled.
        /// </summary>
        public static List<string> Statements = new List<string>();

        public static void Log(LogLevel level, string sentence, params object[] args) {
            // Compares by enum order. With Level at Info, for example, Debug statements are
            // dropped and Warn statements are kept. A null sentence is ignored.
            if(level < Level || sentence == null) {
                return;
            }
            // The sentence is a format string, and its placeholders are filled from args.
            String message = String.Format(sentence, args);
            Trace.WriteLine(message);
            if (Windroplr.DebugEnabled) {
                Statements.Add(message);
                DebugWindow.AddLogStatement(message);
            }
        }

        public static void Debug(string sentence, params object[] args) {
            Log(LogLevel.Debug, sentence, args);
        }
        
        public static void Info(string sentence, params object[] args) {
            Log(LogLevel.Info, sentence, args);
        }

        public static void Warn(string sentence, params object[] args) {
            Log(LogLevel.Warn, sentence, args);
        }

        public static void Error(string sentence, params object[] args) {
            Log(LogLevel.Error, sentence, args);
        }
    }
}
