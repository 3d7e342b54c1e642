/*
 * Holds one language pair together with the options, service, limiter, retry helper and logger
 * that the director hands over, and passes each of them unchanged to every session it creates.
 * Lookup sessions and store sessions are built the same way, so all sessions of one engine share
 * one limiter and one retry helper.
 */
using System;
using System.Drawing;
using System.Reflection;
using MemoQ.MTInterfaces;
using DSTransPlugin.Helper;

namespace DSTransPlugin
{
	public class DSMTEngine : EngineBase
	{
		private readonly string srcLangCode;

		private readonly string trgLangCode;

		private readonly DSMTOptions options;

		private readonly LLMMTService mtService;

		private readonly LimitHelper rateLimitHelper;

		private readonly RetryHelper retryHelper;

		private readonly LoggingHelper loggingHelper;

		/// <summary>
		/// Reports a parallelism of one to the host.
		/// </summary>
		public override int MaxDegreeOfParallelism => 1;

		public DSMTEngine(string srcLangCode, string trgLangCode, DSMTOptions options, LLMMTService mtService, LimitHelper rateLimitHelper, RetryHelper retryHelper, LoggingHelper loggingHelper)
		{
			this.srcLangCode = srcLangCode;
			this.trgLangCode = trgLangCode;
			this.options = options;
			this.mtService = mtService;
			this.rateLimitHelper = rateLimitHelper;
			this.retryHelper = retryHelper;
			this.loggingHelper = loggingHelper;
		}

		public override ISession CreateLookupSession()
		{
			return new DSMTSession(srcLangCode, trgLangCode, options, mtService, rateLimitHelper, retryHelper, loggingHelper);
		}

		public override void SetProperty(string name, string value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads the embedded bitmap again on each get, so each access returns a new Image.
		/// </summary>
		public override Image SmallIcon => Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("DSTransPlugin.Icon.bmp"));

		public override bool SupportsFuzzyCorrection => false;

		public override ISessionForStoringTranslations CreateStoreTranslationSession()
		{
			return new DSMTSession(srcLangCode, trgLangCode, options, mtService, rateLimitHelper, retryHelper, loggingHelper);
		}

		/// <summary>
		/// Nothing is released here because the logger is shared with the director, which disposes
		/// it in Cleanup.
		/// </summary>
		public override void Dispose()
		{
		}
	}
}
