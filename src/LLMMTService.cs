using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace DSTransPlugin
{
	/// <summary>
	/// Translates through DeepSeekHelper, one request a text, and holds the default limits that
	/// the director uses when the custom request limit is off.
	/// </summary>
	public class LLMMTService
	{
		/// <summary>
		/// Replaces the HTTP client that DeepSeekHelper sends through; its timeout is FailedTimeoutSec.
		/// </summary>
		public static void RefreshHttpClient(DSMTOptions options)
		{
			DeepSeekHelper.client = new HttpClient { Timeout = TimeSpan.FromSeconds(options.GeneralSettings.FailedTimeoutSec) };
		}

		public int MaxThreadHold() => 4;

		public int MaxQueriesPerWindow() => 60;

		public int WindowSizeMs() => 60000;

		public double Smoothness() => 0;

		public int FailedTimeoutMs() => 90000;

		public int RetryWaitingMs() => 1000;

		public int NumberOfRetries() => 2;

		/// <summary>
		/// tmSource and tmTarget are the translation memory hit, if any; they are not sent.
		/// </summary>
		public string TranslateText(DSMTOptions options, string text, string srcLangCode, string trgLangCode, string tmSource, string tmTarget)
		{
			return DeepSeekHelper.CallDeepSeekAPI(options, text, srcLangCode, trgLangCode).GetAwaiter().GetResult();
		}

		public List<string> BatchTranslateText(DSMTOptions options, List<string> texts, string srcLangCode, string trgLangCode, List<string> tmSources, List<string> tmTargets)
		{
			return texts.Select(text => TranslateText(options, text, srcLangCode, trgLangCode, null, null)).ToList();
		}
	}
}
