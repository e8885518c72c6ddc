/*
 * A logger that writes to a named file. The short constructor overwrites the file, with autoflush
 * and duplicate filtering on. Reopen appends to the same file using the current AutoFlush.
 */
using System.IO;

namespace Galsavel.Framework.IO
{
	public class FileLogger : Logger
	{
		private string file;

		public FileLogger(string file)
			: this(file, true, true, false)
		{
		}

		public FileLogger(string file, bool autoFlush, bool filterDuplicateWarnings, bool append)
			: base(new StreamWriter(file, append), autoFlush, filterDuplicateWarnings)
		{
			this.file = file;
		}

		protected override void Reopen()
		{
			logWriter = new StreamWriter(file, true);
			logWriter.AutoFlush = AutoFlush;
		}
	}
}
