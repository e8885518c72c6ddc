/*
 * Formats messages with a severity prefix and writes them through a StreamWriter that subclasses
 * can replace. Every Write and WriteLine overload ends in one of the two virtual LogType
 * overloads. Each of those runs ProcessText first, and a null result means the message is dropped.
 * While duplicate filtering is on, warning texts are remembered for the life of the logger.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Galsavel.Framework.IO
{
	public abstract class Logger
	{
		protected StreamWriter logWriter;
		private bool filterDuplicateWarnings;
		/// <summary>
		/// Holds every distinct warning text written while filtering was on; it only grows, so each
		/// lookup scans all earlier warnings.
		/// </summary>
		List<string> warnings;
		private bool autoFlush;

		public Logger(StreamWriter writer, bool autoFlush, bool filterDuplicateWarnings)
		{
			this.logWriter = writer;
			this.autoFlush = autoFlush;
			this.filterDuplicateWarnings = filterDuplicateWarnings;
			// With AutoFlush set, the writer flushes after each write, so log lines reach the file
			// even if the process stops abruptly.
			this.logWriter.AutoFlush = autoFlush;
			this.warnings = new List<string>();
		}

		protected virtual void Reopen()
		{
		}

		public void WriteLine(string text)
		{
			WriteLine(LogType.None, text);
		}

		public void WriteLine(string format, params object[] arg)
		{
			WriteLine(LogType.None, format, arg);
		}

		public void WriteLine(LogType logType, string format, params object[] arg)
		{
			// Formatting happens before filtering, so duplicates are compared on the finished
			// text: "Missing {0}" with "a" and then "b" counts as two warnings.
			WriteLine(logType, String.Format(format, arg));
		}

		public virtual void WriteLine(LogType logType, string text)
		{
			string str = ProcessText(logType, text);
			if (str != null)
			{
				// A writer whose BaseStream is null is treated as closed and handed to Reopen;
				// only WriteLine performs this check.
				if (logWriter.BaseStream == null)
				{
					Reopen();
				}
				WriteString(str + Environment.NewLine);
			}
		}

		public void Write(string format, params object[] arg)
		{
			Write(LogType.None, format, arg);
		}

		public void Write(string text)
		{
			Write(LogType.None, text);
		}

		public void Write(LogType logType, string format, params object[] arg)
		{
			Write(logType, String.Format(format, arg));
		}

		public virtual void Write(LogType logType, string text)
		{
			string str = ProcessText(logType, text);
			if (str != null)
			{
				WriteString(str);
			}
		}

		private string ProcessText(LogType logType, string text)
		{
			// Error gets eight spaces of indent and Warning four, while None and any other LogType
			// get no prefix.
			string prefix = "";
			switch (logType)
			{
				case LogType.Error:
					prefix = "        " + "[ERROR] ";
					break;

				case LogType.Warning:
					prefix = "    " + "[WARNING] ";

					if (FilterDuplicateWarnings)
					{
						// The match is an exact, case-sensitive comparison on the text without its
						// prefix, and returning null suppresses the whole line.
						if (warnings.Contains(text))
						{
							return null;
						}
						warnings.Add(text);
					}

					break;
			}
			return prefix + text;
		}

		protected virtual void WriteString(string str)
		{
			logWriter.Write(str);
		}

		public void Close()
		{
			logWriter.Close();
		}

		public bool FilterDuplicateWarnings
		{
			get { return filterDuplicateWarnings; }
			set { filterDuplicateWarnings = value; }
		}

		/// <summary>
		/// FileLogger reads this flag when it builds a replacement writer; the open writer keeps
		/// the setting it was given at construction or reopen.
		/// </summary>
		public bool AutoFlush
		{
			get { return autoFlush; }
			set { autoFlush = value; }
		}
	}
}
