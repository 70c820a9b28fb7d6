using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.App
{
	/// <summary>
	/// The program's log: a file that each start begins anew. A line is written when its level is within Level
	/// (Error, Warning, Light, General, Verbose); Any is always written, Off writes nothing else.
	/// </summary>
	public class LogEx : ILogEx
	{
		private readonly string fFile;
		private readonly object fLock = new object();

		public LogEx(string file, LogLevel level)
		{
			fFile = file;
			Level = level;
			lock (fLock)
			{
				File.WriteAllText(fFile, string.Empty);
			}
		}

		public LogLevel Level { get; set; }

		public void Any(string format, params object[] args)
		{
			Write("ANY", format, args);
		}

		public void Error(Exception exception)
		{
			Write(LogLevel.Error, Convert.ToString(exception), null);
		}

		public void Error(string format, params object[] args)
		{
			Write(LogLevel.Error, format, args);
		}

		public void Warn(string format, params object[] args)
		{
			Write(LogLevel.Warning, format, args);
		}

		public void Light(string format, params object[] args)
		{
			Write(LogLevel.Light, format, args);
		}

		public void Info(string format, params object[] args)
		{
			Write(LogLevel.General, format, args);
		}

		public void General(string format, params object[] args)
		{
			Write(LogLevel.General, format, args);
		}

		public void Verbose(string format, params object[] args)
		{
			Write(LogLevel.Verbose, format, args);
		}

		private void Write(LogLevel level, string format, object[] args)
		{
			if (level <= Level)
			{
				Write(level.ToString().ToUpperInvariant(), format, args);
			}
		}

		private void Write(string label, string format, object[] args)
		{
			string text;
			try
			{
				text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
			}
			catch (FormatException)
			{
				text = format + " " + string.Join(" ", args);
			}
			string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} [{2}] {3}{4}",
				DateTime.Now, label, Thread.CurrentThread.ManagedThreadId, text, Environment.NewLine);
			lock (fLock)
			{
				try
				{
					File.AppendAllText(fFile, line);
				}
				catch (IOException)
				{
					// a log that cannot be written must not stop the program
				}
			}
		}
	}
}
