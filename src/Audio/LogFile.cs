using System;
using System.IO;
using AppCore;

namespace Audio
{
	// The log file: every log line from then on is written to it too (the validator's "log" argument).
	public static class LogFile
	{
		private static string path;

		public static void Open(string file, bool append)
		{
			// Without append, the file is emptied now, or created if missing.
			if (!append) {
				File.WriteAllText(file, string.Empty);
			}
			// The handler is hooked on the first open only; later opens just switch the file.
			if (path == null) {
				GameLog.Written += Write;
			}
			path = file;
		}

		private static void Write(string level, string message)
		{
			File.AppendAllText(path, DateTime.UtcNow.ToString("u") + " " + level + " " + message + Environment.NewLine);
		}
	}
}
