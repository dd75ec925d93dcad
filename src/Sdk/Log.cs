using System;

namespace FenleNix {
	/// <summary>
	/// Writes one line per message, tagged with its level, to the console.
	/// </summary>
	public static class Log {
		public static void D(string message) {
			Write("D", message);
		}

		public static void W(string message) {
			Write("W", message);
		}

		public static void E(string message) {
			Write("E", message);
		}

		public static void E(string message, Exception ex) {
			Write("E", message + ": " + ex);
		}

		private static void Write(string level, string message) {
			Console.WriteLine("[FenleNix " + level + "] " + message);
		}
	}
}
