using System;
using System.IO;
using System.Threading;

namespace DSTransPlugin.Helper
{
	/// <summary>
	/// Writes each batch's start, messages and end, under a scope id of its own, to
	/// Log/FlyMTBatch.&lt;date&gt;.log under the data folder, so that overlapping batches can be
	/// told apart.
	/// </summary>
	public static class FlyBatchParalellizationLogger
	{
		private static int lastScopeId;

		/// <summary>
		/// Always gives a scope; with no data folder it writes nothing.
		/// </summary>
		public static FlyBatchTranslateScope CreateScope(int batchSize, string dataDir)
		{
			string logFilePath = string.IsNullOrEmpty(dataDir) ? null : Path.Combine(dataDir, "Log", $"FlyMTBatch.{DateTime.Now:yyyy-MM-dd}.log");
			FlyBatchTranslateScope scope = new FlyBatchTranslateScope(Interlocked.Increment(ref lastScopeId), logFilePath);
			scope.WriteLog($"start, {batchSize} segments");
			return scope;
		}
	}

	public class FlyBatchTranslateScope : IDisposable
	{
		private static readonly object fileLock = new object();

		private readonly int scopeId;

		private readonly string logFilePath;

		internal FlyBatchTranslateScope(int scopeId, string logFilePath)
		{
			this.scopeId = scopeId;
			this.logFilePath = logFilePath;
		}

		/// <summary>
		/// A log that can't be written is passed over, so the batch goes on.
		/// </summary>
		public void WriteLog(string message)
		{
			if (logFilePath == null)
			{
				return;
			}
			try
			{
				lock (fileLock)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
					File.AppendAllText(logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{scopeId}] {message}{Environment.NewLine}");
				}
			}
			catch
			{
			}
		}

		public void Dispose()
		{
			WriteLog("end");
		}
	}
}
