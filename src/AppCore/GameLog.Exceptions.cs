using System;

namespace AppCore
{
	// The race's logging call that carries an exception.
	public static partial class GameLog
	{
		public static void A(string message, Exception ex, UnityEngine.Object context) { Write("ERROR", LogCat.DEFAULT, message, ex); }
	}
}
