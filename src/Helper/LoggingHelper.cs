using System;
using System.IO;
using System.Text;

namespace DSTransPlugin.Helper
{
	/// <summary>
	/// Appends timestamped lines to one log file; calls from several threads take turns.
	/// </summary>
	public class LoggingHelper : IDisposable
	{
		private readonly StreamWriter writer;

		public LoggingHelper(string logFilePath)
		{
			writer = new StreamWriter(logFilePath, true, Encoding.UTF8) { AutoFlush = true };
		}

		public void Log(string message)
		{
			lock (writer)
			{
				writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
			}
		}

		public void Dispose()
		{
			lock (writer)
			{
				writer.Dispose();
			}
		}
	}
}
