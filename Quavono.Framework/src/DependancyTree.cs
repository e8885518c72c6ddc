/*
 * Records the last write time of every file under a directory tree, plus individually added files,
 * so callers can ask whether anything changed since the snapshot. IsUpToDate rescans under the
 * lock and fails on a new or modified file, then compares the visited count with the snapshot size
 * to catch deletions; Reset takes a fresh snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Quavono.Framework
{
	public class DependancyTree
	{
		string FPath;
		Dictionary<string, DateTime> FModifiedTimes;
		List<string> FAdditionalFiles;
		Lock FLock = new Lock();

		public DependancyTree(string path)
		{
			using (FLock.Enter()) {
				FAdditionalFiles = new List<string>();
				FModifiedTimes = new Dictionary<string, DateTime>();

				FPath = path;
				foreach (string file in Directory.GetFiles(FPath, "*", SearchOption.AllDirectories))
				{
					FModifiedTimes.Add(file, File.GetLastWriteTime(file));
				}
			}
		}

		public void Add(string path)
		{
			using (FLock.Enter()) {
				// A path already recorded by the directory scan is skipped, so IsUpToDate does not
				// count it twice.
				if (!FModifiedTimes.ContainsKey(path))
				{
					FModifiedTimes.Add(path, File.GetLastWriteTime(path));
					FAdditionalFiles.Add(path);
				}
			}
		}

		public bool IsUpToDate()
		{
			using (FLock.Enter()) {
				int count = 0;
				foreach (string path in Directory.GetFiles(FPath, "*", SearchOption.AllDirectories))
				{
					count++;
					if (!FModifiedTimes.ContainsKey(path))
						return false;
					if (FModifiedTimes[path] != File.GetLastWriteTime(path))
						return false;
				}

				foreach (string path in FAdditionalFiles)
				{
					count++;
					if (!FModifiedTimes.ContainsKey(path))
						return false;
					if (FModifiedTimes[path] != File.GetLastWriteTime(path))
						return false;
				}

				// Deletions are caught here: three snapshotted files with one removed give a count
				// of 2 against 3, so the result is false.
				return count == FModifiedTimes.Count;
			}
		}

		public void Reset()
		{
			using (FLock.Enter()) {
				FModifiedTimes.Clear();
				foreach (string path in Directory.GetFiles(FPath, "*", SearchOption.AllDirectories))
				{
					FModifiedTimes.Add(path, File.GetLastWriteTime(path));
				}
				foreach (string path in FAdditionalFiles)
					FModifiedTimes[path] = File.GetLastWriteTime(path);
			}
		}
	}
}
