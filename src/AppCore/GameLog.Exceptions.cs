using System;

namespace AppCore
{
	// The error logging calls that carry an exception.
	public static partial class GameLog
	{
		public static void LogException(string message, Exception ex) { Write("ERROR", LogCat.DEFAULT, message, ex); }

		/// <summary>
		/// The context object is not written, so both overloads log the same line.
		/// </summary>
		public static void LogException(string message, Exception ex, UnityEngine.Object context) { Write("ERROR", LogCat.DEFAULT, message, ex); }
	}
}
