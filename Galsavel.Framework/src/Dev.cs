/*
 * Static logging front end. Write and WriteLine overloads build their text and pass it to the
 * Listener when one is set, otherwise to a DevLogger, which sends each string back into Log. Log
 * stamps the items with the local time, joins them with commas, optionally echoes the line to the
 * console and appends it to a UTF-8 debug file. The file path is chosen lazily and then cached,
 * and no exception raised while logging escapes Log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Galsavel.Framework.IO;

namespace Galsavel.Framework
{
    public class Dev
    {
        /// <summary>
        /// Empty means no path has been chosen yet; DebugPath fills it in on first use.
        /// </summary>
        private static string FDebugPath = String.Empty;

        public static bool LogToConsole = false;
        /// <summary>
        /// Volatile, so a change made on one thread is seen by Log calls on other threads. When
        /// false, Log does nothing, but Write and WriteLine still reach a listener that has been
        /// set.
        /// </summary>
        public static volatile bool Enabled = true;

        private static Logger listener;
        /// <summary>
        /// Fallback used whenever Listener is null. Its output ends up in Log, so clearing Enabled
        /// also silences Write calls made without a listener.
        /// </summary>
        private static DevLogger defaultLogger = new DevLogger();

        public static void WriteLine(string text)
        {
            WriteLine(LogType.None, text);
        }

        public static void WriteLine(string format, params object[] arg)
        {
            WriteLine(LogType.None, format, arg);
        }

        /// <summary>
        /// The format overloads pass text through string.Format, so literal braces must be doubled;
        /// the plain-text overloads take the text as it is.
        /// </summary>
        public static void WriteLine(LogType logType, string format, params object[] arg)
        {
            WriteLine(logType, string.Format(format, arg));
        }

        public static void Write(string format, params object[] arg)
        {
            Write(LogType.None, format, arg);
        }

        public static void Write(string text)
        {
            Write(LogType.None, text);
        }

        public static void Write(LogType logType, string format, params object[] arg)
        {
            Write(logType, string.Format(format, arg));
        }

        public static void Write(LogType logType, string text)
        {
            // Setting Listener back to null routes later output to defaultLogger again.
            if (listener != null)
            {
                listener.Write(logType, text);
            }
            else
            {
                defaultLogger.Write(logType, text);
            }
        }

        public static void WriteLine(LogType logType, string text)
        {
            if (listener != null)
            {
                listener.WriteLine(logType, text);
            }
            else
            {
                defaultLogger.WriteLine(logType, text);
            }
        }

        public static Logger Listener
        {
            get
            {
                return listener;
            }
            set
            {
                listener = value;
            }
        }

        /// <summary>
        /// A null or empty path makes DebugPath fall back to Debug.log in the startup folder on the
        /// next write.
        /// </summary>
        public static void SetDebugPath(string path)
        {
            FDebugPath = path;
        }

        /// <summary>
        /// On first use, combines the startup folder with Debug.log and caches the result in
        /// FDebugPath, so later calls reuse it.
        /// </summary>
        private static string DebugPath
        {
            get
            {
                if (!string.IsNullOrEmpty(FDebugPath))
                {
                    return FDebugPath;
                }
                else
                {
                    FDebugPath = Path.Combine(Application.StartupPath, "Debug.log");
                    return FDebugPath;
                }
            }
        }

        /// <summary>
        /// Dumps logging information to [Application]\Debug.log
        /// </summary>
        /// <param name="items">Items to be logged</param>
        public static void Log(params object[] items)
        {
            if (Enabled) //log when member is true
            {
                try
                {
                    StringBuilder builder = new StringBuilder();
                    // The # and the space are copied literally and separate the millisecond
                    // timestamp from the items.
                    builder.Append(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff# "));

                    bool first = true;
                    foreach (object item in items)
                    {
                        if (!first)
                        {
                            builder.Append(", ");
                        }

                        // Items go through StringBuilder.Append(object), so a null item adds
                        // nothing: Log("a", 3, null) yields "a, 3, " after the stamp.
                        builder.Append(item);
                        first = false;
                    }

                    builder.AppendLine();

                    if (LogToConsole)
                    {
                        Console.Write(builder);
                    }
                    // The file is opened in append mode and closed on every call, so each line
                    // reaches the file at once and no handle is held between calls.
                    using (StreamWriter writer = new StreamWriter(DebugPath, true, Encoding.UTF8))
                    {
                        writer.Write(builder.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Each report has its own try with an empty catch, so a failing trace listener
                    // or console still cannot throw out of Log.
                    try
                    {
                        Trace.WriteLine(ex);
                    }
                    catch
                    {
                    }
                    try
                    {
                        Console.WriteLine(ex);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
