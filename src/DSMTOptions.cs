/*
 * Defines the plugin's settings. The general object carries the endpoint, model, prompt, tag
 * handling, logging and request-limit values, and the secure object carries only the API key. The
 * options class wraps both and is built from, or serialized back to, the host's plugin settings.
 */
using System;
using System.IO;
using MemoQ.MTInterfaces;

namespace DSTransPlugin;

public class DSMTOptions : PluginSettingsObject<DSMTGeneralSettings, DSMTSecureSetting>
{
    public DSMTOptions(PluginSettings serializedSettings) : base(serializedSettings)
    {
    }

    public DSMTOptions(DSMTGeneralSettings generalSettings, DSMTSecureSetting secureSettings) : base(generalSettings, secureSettings)
    {
    }
}

public class DSMTGeneralSettings
{
    public string Endpoint = "https://api.deepseek.com/chat/completions";

    public string Model = "deepseek-chat";
    
    public double Temperature = 0.7;

    /// <summary>
    /// The &lt;srcLang&gt; and &lt;tgtLang&gt; markers are filled with the language codes of the
    /// pair when a request is built.
    /// </summary>
    public string Prompt = "你是一位资深翻译专家，请将我提供的文本从<srcLang>翻译成<tgtLang>。如果有标签，请全部保留，不要添加未提供的标签。只回复译文本身，不要附加任何的说明或解释。";

	/// <summary>
	/// Any value other than OnlyFormatting or BothFormattingAndTags makes the session send plain
	/// text.
	/// </summary>
	public FormattingAndTagsUsageOption FormattingAndTagUsage;

	public bool Checked;

	public string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MemoQ", "Plugins", "DSTransPlugin");

	public bool InsertRequiredTagsToEnd = true;

	public bool NormalizeWhitespaceAroundTags = true;

	public bool EnableStatsAndLog = true;

	public bool EnableCache = false;

	/// <summary>
	/// When false, the director takes the limiter and retry values from the service instead of from
	/// the fields below.
	/// </summary>
	public bool EnableCustomRequestLimit = false;

	public int MaxSegmentsPerRequest = 1;

	public int MaxRequestsHold = 50;

	public int MaxRequestsPerWindow = 10;

	public int WindowSizeMs = 3000;

	public double RequestSmoothness = 0.5;

	/// <summary>
	/// Passed to RetryHelper as its timeout, in milliseconds, when the custom request limit is on;
	/// FailedTimeoutSec is the HTTP client's timeout.
	/// </summary>
	public int FailedTimeoutMs = 60000;

	public int FailedTimeoutSec = 60;

	public int RetryWaitingMs = 2000;

	public int NumberOfRetries = 3;

    public string[] SupportedLanguages = new string[0]; // 支持的语言列表
}

public class DSMTSecureSetting
{
	public string ApiKey = string.Empty;
}
