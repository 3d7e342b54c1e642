// Stand-in for memoQ's MT SDK (interfaces, settings and results): memoQ is the host that loads the
// plug-in, and no registry serves its SDK.
using System;
using System.Drawing;
using System.Windows.Forms;
using MemoQ.Addins.Common.DataStructures;
using MemoQ.Addins.Common.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MemoQ.Addins.Common.Framework
{
	public interface IModuleEnvironment
	{
	}

	public interface IModule
	{
		void Initialize(IModuleEnvironment env);

		void Cleanup();

		bool IsActivated { get; }
	}
}

namespace MemoQ.MTInterfaces
{
	public interface IEnvironment
	{
		/// <summary>
		/// The host's UI language code, such as "eng" or "zho-CN".
		/// </summary>
		string UILang { get; }

		void PluginAvailabilityChanged();
	}

	public abstract class PluginDirectorBase
	{
		public abstract string PluginID { get; }

		public abstract string FriendlyName { get; }

		public abstract string CopyrightText { get; }

		public abstract Image DisplayIcon { get; }

		public abstract IEnvironment Environment { set; }

		public abstract bool InteractiveSupported { get; }

		public abstract bool BatchSupported { get; }

		public abstract bool StoringTranslationSupported { get; }

		public abstract bool IsLanguagePairSupported(LanguagePairSupportedParams args);

		public abstract IEngine2 CreateEngine(CreateEngineParams args);

		public abstract PluginSettings EditOptions(IWin32Window parentForm, PluginSettings settings);
	}

	public interface IEngine2 : IDisposable
	{
		int MaxDegreeOfParallelism { get; }

		ISession CreateLookupSession();

		ISessionForStoringTranslations CreateStoreTranslationSession();

		void SetProperty(string name, string value);

		Image SmallIcon { get; }

		bool SupportsFuzzyCorrection { get; }
	}

	public abstract class EngineBase : IEngine2
	{
		public abstract int MaxDegreeOfParallelism { get; }

		public abstract ISession CreateLookupSession();

		public abstract ISessionForStoringTranslations CreateStoreTranslationSession();

		public abstract void SetProperty(string name, string value);

		public abstract Image SmallIcon { get; }

		public abstract bool SupportsFuzzyCorrection { get; }

		public abstract void Dispose();
	}

	public interface ISession : IDisposable
	{
		TranslationResult TranslateCorrectSegment(Segment segm, Segment tmSource, Segment tmTarget);

		TranslationResult[] TranslateCorrectSegment(Segment[] segs, Segment[] tmSources, Segment[] tmTargets);
	}

	public interface ISessionForStoringTranslations : IDisposable
	{
		void StoreTranslation(TranslationUnit transunit);

		int[] StoreTranslation(TranslationUnit[] transunits);
	}

	public class TranslationUnit
	{
	}

	public class TranslationResult
	{
		public Segment Translation { get; set; }

		public MTException Exception { get; set; }
	}

	public class MTException : Exception
	{
		public string EnglishMessage { get; }

		public MTException(string message, string englishMessage, Exception innerException) : base(message, innerException)
		{
			EnglishMessage = englishMessage;
		}
	}

	public class LanguagePairSupportedParams
	{
		public string SourceLangCode { get; set; }

		public string TargetLangCode { get; set; }
	}

	public class CreateEngineParams
	{
		public PluginSettings PluginSettings { get; set; }

		public string SourceLangCode { get; set; }

		public string TargetLangCode { get; set; }
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum FormattingAndTagsUsageOption
	{
		Plaintext,
		OnlyFormatting,
		BothFormattingAndTags
	}

	/// <summary>
	/// The settings as the host stores them: the general and the secure part, each a JSON text.
	/// </summary>
	public class PluginSettings
	{
		public string GeneralSettings { get; }

		public string SecureSettings { get; }

		public PluginSettings(string generalSettings, string secureSettings)
		{
			GeneralSettings = generalSettings;
			SecureSettings = secureSettings;
		}
	}

	/// <summary>
	/// Reads both parts from PluginSettings; a missing part takes the defaults of its type.
	/// </summary>
	public class PluginSettingsObject<TGeneral, TSecure> where TGeneral : new() where TSecure : new()
	{
		public TGeneral GeneralSettings { get; }

		public TSecure SecureSettings { get; }

		public PluginSettingsObject(PluginSettings serializedSettings)
			: this(read<TGeneral>(serializedSettings?.GeneralSettings), read<TSecure>(serializedSettings?.SecureSettings))
		{
		}

		public PluginSettingsObject(TGeneral generalSettings, TSecure secureSettings)
		{
			GeneralSettings = generalSettings;
			SecureSettings = secureSettings;
		}

		public PluginSettings GetSerializedSettings()
		{
			return new PluginSettings(JsonConvert.SerializeObject(GeneralSettings), JsonConvert.SerializeObject(SecureSettings));
		}

		private static T read<T>(string json) where T : new()
		{
			return string.IsNullOrEmpty(json) ? new T() : JsonConvert.DeserializeObject<T>(json);
		}
	}
}
