/*
 * Acts as the host's entry point. For each engine it builds the options from the stored settings,
 * refreshes the shared HTTP client, takes the limiter and retry values from either the settings or
 * the service's defaults, and hands them all to a new engine for the requested pair. A single
 * logger is created lazily and reused by later engines until Cleanup disposes it. The options
 * dialog rebuilds the options, and on OK it refreshes the HTTP client and signals the host.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MemoQ.Addins.Common.Framework;
using MemoQ.MTInterfaces;
using DSTransPlugin.Helper;

namespace DSTransPlugin
{
    public class DSMTPluginDirector : PluginDirectorBase, IModule
    {
        public const string PluginId = "DSTrans";

        private IEnvironment environment;

        private DSMTOptions options;

        private LoggingHelper loggingHelper;

        override public string PluginID => PluginId;

        override public string FriendlyName => "DS-Trans Plugin";

        override public string CopyrightText => "Copyright © seldadex";

        override public Image DisplayIcon => Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("DSTransPlugin.Icon.bmp"));

        /// <summary>
        /// Besides keeping the environment for the options dialog, the setter passes it to the
        /// localization helper.
        /// </summary>
        override public IEnvironment Environment
        {
            set
            {
                environment = value;
                LocalizationHelper.Instance.SetEnvironment(value);
            }
        }

        public DSMTPluginDirector()
        {
        }

        public void Cleanup()
        {
            if (loggingHelper != null)
            {
                loggingHelper.Dispose();
            }
        }

        public void Initialize(IModuleEnvironment env)
        {
        }

        public bool IsActivated => true;

        public override bool InteractiveSupported => true;

        public override bool BatchSupported => true;

        public override bool StoringTranslationSupported => false;

        /// <summary>
        /// Every pair is accepted, and the SupportedLanguages setting is not consulted.
        /// </summary>
        override public bool IsLanguagePairSupported(LanguagePairSupportedParams args)
        {
            return true;
        }

        override public IEngine2 CreateEngine(CreateEngineParams args)
        {
            // The options field is replaced on every engine creation and on every options edit, so
            // it holds whichever settings came last.
            options = new DSMTOptions(args.PluginSettings);

            // 创建LLMMTService实例
            LLMMTService mtService = new LLMMTService();
            // This is a static call, so each new engine reapplies the current settings to the HTTP
            // client that all engines share.
            LLMMTService.RefreshHttpClient(options);

            LimitHelper rateLimitHelper;
            RetryHelper retryHelper;
            // Each engine gets its own limiter and retry helper, so sessions of one engine share
            // them but separate engines do not.
            if (options.GeneralSettings.EnableCustomRequestLimit)
            {
                rateLimitHelper = new LimitHelper(
                    options.GeneralSettings.MaxRequestsHold,
                    options.GeneralSettings.MaxRequestsPerWindow,
                    options.GeneralSettings.WindowSizeMs,
                    options.GeneralSettings.RequestSmoothness
                );
                retryHelper = new RetryHelper(
                    options.GeneralSettings.FailedTimeoutMs,
                    options.GeneralSettings.RetryWaitingMs,
                    options.GeneralSettings.NumberOfRetries
                );
            }
            else
            {
                rateLimitHelper = new LimitHelper(
                    mtService.MaxThreadHold(),
                    mtService.MaxQueriesPerWindow(),
                    mtService.WindowSizeMs(),
                    mtService.Smoothness()
                );
                retryHelper = new RetryHelper(
                    mtService.FailedTimeoutMs(),
                    mtService.RetryWaitingMs(),
                    mtService.NumberOfRetries()
                );
            }

            if (options.GeneralSettings.EnableStatsAndLog)
            {
                // The logger is created only once per director. A logger made earlier is still
                // passed to later engines even if logging has since been turned off, and its file
                // name keeps the date on which it was created.
                if (loggingHelper == null)
                {
                    // Any failure to create the directory or the logger is swallowed and leaves
                    // the field null, so sessions skip logging and the next engine creation tries
                    // again.
                    try
                    {
                        string logDirPath = Path.Combine(options.GeneralSettings.DataDir, "Log");
                        string logFileName = $"FlyMTPlugin.{DateTime.Now:yyyy-MM-dd}.log";
                        if (!Directory.Exists(logDirPath))
                        {
                            Directory.CreateDirectory(logDirPath);
                        }
                        loggingHelper = new LoggingHelper(Path.Combine(logDirPath, logFileName));
                    }
                    catch
                    {
                    }
                }
            }

            return new DSMTEngine(
                args.SourceLangCode, args.TargetLangCode,
                options, mtService,
                rateLimitHelper: rateLimitHelper, retryHelper: retryHelper,
                loggingHelper: loggingHelper
            );
        }

        override public PluginSettings EditOptions(IWin32Window parentForm, PluginSettings settings)
        {
            options = new DSMTOptions(settings);
            using (FlyMTOptionsForm optionsForm = new FlyMTOptionsForm(environment, options))
            {
                // Only a confirmed dialog refreshes the client and signals the host, but the
                // serialized settings are returned either way.
                if (optionsForm.ShowDialog(parentForm) == DialogResult.OK)
                {
                    LLMMTService.RefreshHttpClient(options);
                    environment.PluginAvailabilityChanged();
                }
            }
            return options.GetSerializedSettings();
        }
    }
}
