// Example host: does memoQ's part for the plug-in, which memoQ would load. It keeps the plug-in's
// settings in DSTransPlugin.settings in the current folder (the general settings' JSON on the first
// line, the secure settings' on the second), made from the defaults on the first run.
// Usage: Example.exe options          opens the options dialog and stores what it returns
//        Example.exe SRC TRG SEGMENT...  translates the first segment as a lookup, then all as a
//                                        batch; a segment may hold <b>, <i>, <u> and <it id="N"/>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MemoQ.Addins.Common.DataStructures;
using MemoQ.Addins.Common.Framework;
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;

namespace DSTransPlugin.Example
{
	public class Program : IEnvironment, IModuleEnvironment
	{
		private const string settingsFile = "DSTransPlugin.settings";

		public string UILang => CultureInfo.CurrentUICulture.Name;

		public void PluginAvailabilityChanged()
		{
			Console.WriteLine("Plug-in availability changed.");
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Program host = new Program();
			DSMTPluginDirector director = new DSMTPluginDirector();
			director.Environment = host;
			director.Initialize(host);
			Console.WriteLine($"{director.PluginID}: {director.FriendlyName}, {director.CopyrightText}, icon {director.DisplayIcon.Size}");
			if (!File.Exists(settingsFile))
			{
				save(new DSMTOptions(new DSMTGeneralSettings(), new DSMTSecureSetting()).GetSerializedSettings());
			}
			string[] lines = File.ReadAllLines(settingsFile);
			PluginSettings settings = new PluginSettings(lines[0], lines[1]);
			if (args.FirstOrDefault() == "options")
			{
				save(director.EditOptions(null, settings));
			}
			else if (args.Length > 2)
			{
				bool supported = director.IsLanguagePairSupported(new LanguagePairSupportedParams { SourceLangCode = args[0], TargetLangCode = args[1] });
				Console.WriteLine($"{args[0]} -> {args[1]} supported: {supported}");
				using (IEngine2 engine = director.CreateEngine(new CreateEngineParams { PluginSettings = settings, SourceLangCode = args[0], TargetLangCode = args[1] }))
				using (ISession session = engine.CreateLookupSession())
				{
					Segment[] segments = args.Skip(2).Select(parse).ToArray();
					print("lookup", session.TranslateCorrectSegment(segments[0], null, null));
					foreach (TranslationResult result in session.TranslateCorrectSegment(segments, null, null))
					{
						print("batch", result);
					}
				}
			}
			director.Cleanup();
		}

		private static void save(PluginSettings settings)
		{
			File.WriteAllLines(settingsFile, new[] { settings.GeneralSettings, settings.SecureSettings });
		}

		/// <summary>
		/// Each &lt;it id="N"/&gt; stands for a new inline tag; N counts from 0.
		/// </summary>
		private static Segment parse(string html)
		{
			InlineTag[] tags = Regex.Matches(html, "<it ").Cast<Match>().Select(m => new InlineTag()).ToArray();
			return SegmentHtmlConverter.ConvertHtml2Segment(html, tags);
		}

		private static void print(string call, TranslationResult result)
		{
			Console.WriteLine(result.Exception != null ? $"{call}: error: {result.Exception.Message}" : $"{call}: {SegmentHtmlConverter.ConvertSegment2Html(result.Translation, true, true)}");
		}
	}
}
