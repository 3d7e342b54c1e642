using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DSTransPlugin.Helper
{
	/// <summary>
	/// Holds calls back so that at most maxRequestsHold run at once, at most maxRequestsPerWindow
	/// start within any windowSizeMs, and starts are spaced smoothness × windowSizeMs /
	/// maxRequestsPerWindow apart. A value of 0 or less turns its limit off.
	/// </summary>
	public class LimitHelper
	{
		private readonly SemaphoreSlim hold;

		private readonly int maxRequestsPerWindow;

		private readonly int windowSizeMs;

		private readonly double spacingMs;

		private readonly Queue<long> starts = new Queue<long>();

		private readonly Stopwatch clock = Stopwatch.StartNew();

		private long lastStart = long.MinValue / 2;

		public LimitHelper(int maxRequestsHold, int maxRequestsPerWindow, int windowSizeMs, double smoothness)
		{
			hold = maxRequestsHold > 0 ? new SemaphoreSlim(maxRequestsHold) : null;
			this.maxRequestsPerWindow = maxRequestsPerWindow > 0 && windowSizeMs > 0 ? maxRequestsPerWindow : 0;
			this.windowSizeMs = windowSizeMs;
			spacingMs = this.maxRequestsPerWindow > 0 && smoothness > 0 ? smoothness * windowSizeMs / maxRequestsPerWindow : 0;
		}

		public T Execute<T>(Func<T> call)
		{
			hold?.Wait();
			try
			{
				waitForStart();
				return call();
			}
			finally
			{
				hold?.Release();
			}
		}

		/// <summary>
		/// Waiting callers queue on the lock, so starts are granted in turn.
		/// </summary>
		private void waitForStart()
		{
			lock (starts)
			{
				while (true)
				{
					long now = clock.ElapsedMilliseconds;
					while (starts.Count > 0 && now - starts.Peek() >= windowSizeMs)
					{
						starts.Dequeue();
					}
					long wait = (long)(lastStart + spacingMs) - now;
					if (maxRequestsPerWindow > 0 && starts.Count >= maxRequestsPerWindow)
					{
						wait = Math.Max(wait, starts.Peek() + windowSizeMs - now);
					}
					if (wait <= 0)
					{
						break;
					}
					Thread.Sleep((int)wait);
				}
				lastStart = clock.ElapsedMilliseconds;
				if (maxRequestsPerWindow > 0)
				{
					starts.Enqueue(lastStart);
				}
			}
		}
	}
}
