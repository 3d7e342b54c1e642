using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using MemoQ.Addins.Common.DataStructures;
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;
using DSTransPlugin.Helper;
using DSTransPlugin.Stubs;
using Xunit;

// The stand-in's printed lines are read from Console.Out, which every test shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSTransPlugin.Tests
{
	public class PluginTests : IEnvironment
	{
		/// <summary>
		/// A static initializer runs once, so one listener serves every test in the run.
		/// </summary>
		private static readonly int port = startStandIn();

		/// <summary>
		/// xUnit makes a new instance for each test, so each test starts with an empty folder; the
		/// batch test relies on finding exactly one log file of each kind there.
		/// </summary>
		private readonly string dataDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		private int availabilityChanges;

		string IEnvironment.UILang => "zh-CN";

		void IEnvironment.PluginAvailabilityChanged() => availabilityChanges++;

		private static int startStandIn()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int free = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			DeepSeekStandIn.Start(free);
			return free;
		}

		private PluginSettings settings(Action<DSMTGeneralSettings> change = null, string apiKey = "test-key")
		{
			DSMTGeneralSettings general = new DSMTGeneralSettings { Endpoint = $"http://127.0.0.1:{port}/chat/completions", DataDir = dataDir, Temperature = 0.3 };
			change?.Invoke(general);
			return new DSMTOptions(general, new DSMTSecureSetting { ApiKey = apiKey }).GetSerializedSettings();
		}

		private static ISession session(DSMTPluginDirector director, PluginSettings settings)
		{
			return director.CreateEngine(new CreateEngineParams { PluginSettings = settings, SourceLangCode = "eng", TargetLangCode = "deu" }).CreateLookupSession();
		}

		private static string standInOutput(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void LookupSendsSettingsAndGivesTranslation()
		{
			TranslationResult result = null;
			string output = standInOutput(() => result = session(new DSMTPluginDirector(), settings()).TranslateCorrectSegment(SegmentBuilder.CreateFromString("Hello world"), null, null));
			Assert.Null(result.Exception);
			Assert.Equal("HELLO WORLD", result.Translation.PlainText);
			Assert.Contains("temperature=0.3", output);
			Assert.Contains("从eng翻译成deu", output);

			// Lookups that run at once each send their own key.
			DSMTPluginDirector director = new DSMTPluginDirector();
			// No retries, so the failing session fails at once; 100 requests per window keeps the
			// limiter from holding the 40 calls back.
			ISession[] sessions = new[] { "test-key", "" }.Select(key => session(director, settings(g => { g.EnableCustomRequestLimit = true; g.MaxRequestsPerWindow = 100; g.RequestSmoothness = 0; g.NumberOfRetries = 0; }, key))).ToArray();
			// AsOrdered keeps result i in place, so even indexes used the key and odd ones used
			// the empty key; the assertion shows that concurrent sessions don't mix up keys.
			TranslationResult[] results = Enumerable.Range(0, 40).AsParallel().AsOrdered().WithDegreeOfParallelism(8).Select(i => sessions[i % 2].TranslateCorrectSegment(SegmentBuilder.CreateFromString("x"), null, null)).ToArray();
			Assert.All(Enumerable.Range(0, 40), i => Assert.Equal(i % 2 == 1, results[i].Exception != null));
		}

		[Fact]
		public void BatchGivesTranslationsInOrderOrEachTheError()
		{
			Segment[] segments = { SegmentBuilder.CreateFromString("one"), SegmentBuilder.CreateFromString("two") };
			DSMTPluginDirector director = new DSMTPluginDirector();
			TranslationResult[] results = session(director, settings()).TranslateCorrectSegment(segments, null, null);
			Assert.Equal(new[] { "ONE", "TWO" }, results.Select(r => r.Translation.PlainText));

			// An empty key with RetryWaitingMs 0 makes every attempt fail with 401 without waiting
			// between attempts.
			results = session(director, settings(g => { g.EnableCustomRequestLimit = true; g.RetryWaitingMs = 0; }, "")).TranslateCorrectSegment(segments, null, null);
			director.Cleanup();
			Assert.All(results, r => Assert.Contains("401", r.Exception.Message));
			string[] batchLog = File.ReadAllLines(Directory.GetFiles(Path.Combine(dataDir, "Log"), "FlyMTBatch.*.log").Single());
			// The failing batch's start, its 401 line and its end are the last three lines, so two
			// lines come before them in the same file.
			Assert.Equal(5, batchLog.Length);
			Assert.EndsWith("start, 2 segments", batchLog[2]);
			Assert.Contains("401", batchLog[3]);
			Assert.EndsWith("end", batchLog[4]);
			Assert.Contains("eng -> deu, 2 segment(s), error:", File.ReadAllText(Directory.GetFiles(Path.Combine(dataDir, "Log"), "FlyMTPlugin.*.log").Single()));
		}

		[Theory]
		[InlineData(FormattingAndTagsUsageOption.BothFormattingAndTags, "HELLO <b>BIG</b><it id=\"0\"/> WORLD")]
		[InlineData(FormattingAndTagsUsageOption.OnlyFormatting, "HELLO <b>BIG</b> WORLD<it id=\"0\"/>")]
		public void TagModesKeepFormattingAndTags(FormattingAndTagsUsageOption mode, string expected)
		{
			InlineTag tag = new InlineTag();
			Segment source = SegmentHtmlConverter.ConvertHtml2Segment("Hello <b>big</b><it id=\"0\"/> world", new[] { tag });
			// With BothFormattingAndTags the tag keeps its place; with OnlyFormatting it ends up
			// after the text.
			Segment translation = session(new DSMTPluginDirector(), settings(g => g.FormattingAndTagUsage = mode)).TranslateCorrectSegment(source, null, null).Translation;
			Assert.Equal(expected, SegmentHtmlConverter.ConvertSegment2Html(translation, true, true));
			// The translation must hold the very tag object of the source, not a copy.
			Assert.Same(tag, translation.ITags.Single());
		}

		[Fact]
		public void CustomRequestLimitSpreadsLookupsOverWindows()
		{
			// One request at a time, two starts per 800 ms window, and no spacing between starts.
			ISession limited = session(new DSMTPluginDirector(), settings(g =>
			{
				g.EnableCustomRequestLimit = true;
				g.MaxRequestsHold = 1;
				g.MaxRequestsPerWindow = 2;
				g.WindowSizeMs = 800;
				g.RequestSmoothness = 0;
			}));
			Stopwatch clock = Stopwatch.StartNew();
			// Five lookups run in sequence. The third must wait until 800 ms after the first
			// start, and the fifth until 800 ms after the third, which is at least 1600.
			long[] done = Enumerable.Range(0, 5).Select(i => { limited.TranslateCorrectSegment(SegmentBuilder.CreateFromString("x"), null, null); return clock.ElapsedMilliseconds; }).ToArray();
			Assert.True(done[1] < 700, "two fit in the first window");
			Assert.True(done[2] >= 800 && done[4] >= 1600, string.Join(",", done));
		}

		[Fact]
		public void LimiterSpacesStartsBySmoothness()
		{
			// No hold limit, four starts per 400 ms, and smoothness 1, which spaces starts 1 × 400
			// / 4 = 100 ms apart.
			LimitHelper limiter = new LimitHelper(0, 4, 400, 1);
			Stopwatch clock = Stopwatch.StartNew();
			long[] starts = Enumerable.Range(0, 3).Select(i => limiter.Execute(() => clock.ElapsedMilliseconds)).ToArray();
			Assert.True(starts[1] - starts[0] >= 95 && starts[2] - starts[1] >= 95, string.Join(",", starts));
		}

		[Fact]
		public void RetryTriesAgainThenGivesUpWithLastFailure()
		{
			int calls = 0;
			Assert.Equal("done", new RetryHelper(200, 0, 2).Execute(() => ++calls == 1 ? throw new Exception("first") : "done"));
			calls = 0;
			// The first attempt sleeps past the 200 ms timeout and is dropped; the second attempt
			// returns 2.
			Assert.Equal(2, new RetryHelper(200, 0, 2).Execute(() => { int attempt = ++calls; System.Threading.Thread.Sleep(attempt == 1 ? 1000 : 0); return attempt; }));
			calls = 0;
			// A timeout of 0 means none; one attempt plus two retries all throw, and the third
			// failure is the one that surfaces.
			Exception failure = Assert.Throws<Exception>(() => new RetryHelper(0, 0, 2).Execute<string>(() => throw new Exception($"failure {++calls}")));
			Assert.Equal("failure 3", failure.Message);
		}

		[Fact]
		public void OptionsOkStoresChangesAndCancelDropsThem()
		{
			DSMTPluginDirector director = new DSMTPluginDirector { Environment = this };
			string title = null;
			// EditOptions blocks in the modal dialog. The WinForms timer ticks on the UI thread
			// during that loop, finds the form, changes Model, and clicks OK or Cancel.
			PluginSettings edit(bool ok)
			{
				Timer timer = new Timer { Interval = 100 };
				timer.Tick += (sender, e) =>
				{
					Form form = Application.OpenForms.OfType<FlyMTOptionsForm>().FirstOrDefault();
					if (form != null)
					{
						timer.Stop();
						title = form.Text;
						form.Controls.Find("Model", true).Single().Text = "deepseek-reasoner";
						(ok ? form.AcceptButton : form.CancelButton).PerformClick();
					}
				};
				timer.Start();
				return director.EditOptions(null, settings());
			}
			// Cancel leaves the returned settings at the default model and raises no availability
			// change.
			Assert.Contains("\"Model\":\"deepseek-chat\"", edit(false).GeneralSettings);
			Assert.Equal(0, availabilityChanges);
			// The title is Chinese because this environment reports "zh-CN".
			Assert.Equal("DS-Trans 插件设置", title);
			PluginSettings changed = edit(true);
			Assert.Equal(1, availabilityChanges);
			Assert.Contains("model=deepseek-reasoner", standInOutput(() => session(director, changed).TranslateCorrectSegment(SegmentBuilder.CreateFromString("x"), null, null)));
		}
	}
}
