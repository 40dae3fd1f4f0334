// Stand-in for the maker's logger, which can't be had here: writes each entry to standard error.
using System;

namespace SpaceApe.Logger
{
	public static class Logger
	{
		public static void DebugCh(string channel, object message)
		{
			Write("DEBUG", channel, message);
		}

		public static void WarnCh(string channel, object message)
		{
			Write("WARN", channel, message);
		}

		public static void Warn(string channel, object message)
		{
			Write("WARN", channel, message);
		}

		static void Write(string level, string channel, object message)
		{
			Console.Error.WriteLine("[" + level + "] [" + channel + "] " + message);
		}
	}
}
