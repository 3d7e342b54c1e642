using System;
using System.Threading;
using System.Threading.Tasks;

namespace DSTransPlugin.Helper
{
	/// <summary>
	/// Runs a call, and again after retryWaitingMs when it throws or runs past failedTimeoutMs
	/// (0: no timeout), up to numberOfRetries more times; then the last failure is thrown.
	/// </summary>
	public class RetryHelper
	{
		private readonly int failedTimeoutMs;

		private readonly int retryWaitingMs;

		private readonly int numberOfRetries;

		public RetryHelper(int failedTimeoutMs, int retryWaitingMs, int numberOfRetries)
		{
			this.failedTimeoutMs = failedTimeoutMs;
			this.retryWaitingMs = retryWaitingMs;
			this.numberOfRetries = numberOfRetries;
		}

		public T Execute<T>(Func<T> call)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					// A call that times out is left to finish on its own; its result is dropped.
					Task<T> task = Task.Run(call);
					if (Task.WaitAny(new Task[] { task }, failedTimeoutMs > 0 ? failedTimeoutMs : Timeout.Infinite) < 0)
					{
						throw new TimeoutException($"The request timed out after {failedTimeoutMs} ms.");
					}
					return task.GetAwaiter().GetResult();
				}
				catch (Exception) when (attempt < numberOfRetries)
				{
					Thread.Sleep(retryWaitingMs);
				}
			}
		}
	}
}
