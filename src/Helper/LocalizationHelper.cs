/*
 * Looks up each UI text by key in a fixed table of English and Chinese pairs. The language is
 * chosen on every call from the environment last given to SetEnvironment. The single shared
 * Instance means the options form and every other caller use that same environment.
 */
using System.Collections.Generic;
using MemoQ.MTInterfaces;

namespace DSTransPlugin.Helper
{
	/// <summary>
	/// Gives the plug-in's texts in the host's UI language: Chinese when that is Chinese, English
	/// otherwise. An unknown key comes back as it is.
	/// </summary>
	public class LocalizationHelper
	{
		public static LocalizationHelper Instance { get; } = new LocalizationHelper();

		/// <summary>
		/// Null until SetEnvironment runs, and until then every text is English.
		/// </summary>
		private IEnvironment environment;

		// Key → English, Chinese.
		private static readonly Dictionary<string, string[]> texts = new Dictionary<string, string[]>
		{
			["OptionsTitle"] = new[] { "DS-Trans Plugin options", "DS-Trans 插件设置" },
			["OK"] = new[] { "OK", "确定" },
			["Cancel"] = new[] { "Cancel", "取消" },
			["ApiKey"] = new[] { "API key", "API 密钥" },
			["Endpoint"] = new[] { "Endpoint", "接口地址" },
			["Model"] = new[] { "Model", "模型" },
			["Temperature"] = new[] { "Temperature", "温度" },
			["Prompt"] = new[] { "Prompt", "提示词" },
			["FormattingAndTagUsage"] = new[] { "Formatting and tags", "格式和标签" },
			["Plaintext"] = new[] { "Plain text", "纯文本" },
			["OnlyFormatting"] = new[] { "Formatting only", "仅格式" },
			["BothFormattingAndTags"] = new[] { "Formatting and tags", "格式和标签" },
			["NormalizeWhitespaceAroundTags"] = new[] { "Normalize whitespace around tags", "规范标签前后的空白" },
			["EnableStatsAndLog"] = new[] { "Enable statistics and log", "启用统计和日志" },
			["DataDir"] = new[] { "Data folder", "数据文件夹" },
			["EnableCustomRequestLimit"] = new[] { "Custom request limit", "自定义请求限制" },
			["MaxRequestsHold"] = new[] { "Requests at once", "最大并发请求数" },
			["MaxRequestsPerWindow"] = new[] { "Requests per window", "每个窗口的请求数" },
			["WindowSizeMs"] = new[] { "Window (ms)", "窗口大小（毫秒）" },
			["RequestSmoothness"] = new[] { "Smoothness (0-1)", "平滑度（0-1）" },
			["FailedTimeoutMs"] = new[] { "Request timeout (ms)", "请求超时（毫秒）" },
			["RetryWaitingMs"] = new[] { "Wait before retry (ms)", "重试等待（毫秒）" },
			["NumberOfRetries"] = new[] { "Retries", "重试次数" },
			["FailedTimeoutSec"] = new[] { "HTTP timeout (s)", "HTTP 超时（秒）" },
		};

		public void SetEnvironment(IEnvironment environment)
		{
			this.environment = environment;
		}

		public string GetResourceString(string key)
		{
			// A code that starts with "zh" picks Chinese: "zh-CN" and "zho-CN" do, "eng" does not,
			// and a null language gives English.
			bool chinese = environment?.UILang?.StartsWith("zh") == true;
			// Index 0 of each pair is English and index 1 is Chinese.
			return texts.TryGetValue(key, out string[] text) ? text[chinese ? 1 : 0] : key;
		}
	}
}
