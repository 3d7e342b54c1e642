/*
 * Turns memoQ segments into text in the chosen formatting mode, sends that text to the service
 * through the retry helper wrapped around the rate limiter, and turns the reply back into
 * segments. The single path and the batch path both catch every exception and return it inside the
 * results instead of throwing it. Both write one log line per request when a logger is present.
 * All collaborators come from the engine and are shared with its other sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MemoQ.Addins.Common.DataStructures;
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;
using DSTransPlugin.Helper;


namespace DSTransPlugin
{
    public class DSMTSession : ISession, IDisposable, ISessionForStoringTranslations
    {
        private readonly string srcLangCode;

        private readonly string trgLangCode;

        private readonly DSMTOptions options;

        private readonly LLMMTService mtService;

        private readonly LimitHelper rateLimitHelper;

        private readonly RetryHelper retryHelper;

        private readonly LoggingHelper loggingHelper;

        public DSMTSession(string srcLangCode, string trgLangCode, DSMTOptions options, LLMMTService mtService, LimitHelper rateLimitHelper, RetryHelper retryHelper, LoggingHelper loggingHelper)
        {
            this.srcLangCode = srcLangCode;
            this.trgLangCode = trgLangCode;
            this.options = options;
            this.mtService = mtService;
            this.rateLimitHelper = rateLimitHelper;
            this.retryHelper = retryHelper;
            this.loggingHelper = loggingHelper;
        }

        /// <summary>
        /// Sends the text through the service, by way of the retry helper and the limiter; any
        /// exception comes back as the result's Exception rather than being thrown to the host.
        /// </summary>
        public TranslationResult TranslateCorrectSegment(Segment segm, Segment tmSource, Segment tmTarget)
        {
            TranslationResult translationResult = new TranslationResult();
            try
            {
                string sourceText = convertSegment2String(segm);
                // The retry helper sits outside the limiter, so whatever it repeats includes the
                // limiter step, and the TM segments received here are not passed on.
                string translatedText = retryHelper.Execute(() => rateLimitHelper.Execute(() => mtService.TranslateText(options, sourceText, srcLangCode, trgLangCode, null, null)));
                translationResult.Translation = convertString2Segment(segm, translatedText);
                logRequest(1, null);
            }
            catch (Exception ex)
            {
                logRequest(1, ex.Message);
                translationResult.Exception = new MTException(ex.Message, ex.Message, ex);
            }
            return translationResult;
        }

        public TranslationResult[] TranslateCorrectSegment(Segment[] segs, Segment[] tmSources, Segment[] tmTargets)
        {
            TranslationResult[] results = new TranslationResult[segs.Length];
            // The scope gets the segment count and the data directory, which is null if the
            // options or their general settings are null.
            using (FlyBatchTranslateScope scope = FlyBatchParalellizationLogger.CreateScope(segs.Length, options?.GeneralSettings?.DataDir))
            {
                try
                {
                    List<string> sourceTexts = segs.Select(s => convertSegment2String(s)).ToList();
                    int ind = 0;
                    // Translations are matched to segments purely by position: the nth string
                    // returned goes to the nth segment, so the service must return the strings in
                    // input order.
                    foreach (string trans_text in retryHelper.Execute(() => rateLimitHelper.Execute(() => mtService.BatchTranslateText(options, sourceTexts, srcLangCode, trgLangCode, null, null))))
                    {
                        results[ind] = new TranslationResult();
                        results[ind].Translation = convertString2Segment(segs[ind], trans_text);
                        ind++;
                    }
                    logRequest(segs.Length, null);
                }
                catch (Exception ex)
                {
                    scope.WriteLog(ex.Message);
                    logRequest(segs.Length, ex.Message);
                    // Every entry gets the same exception, including entries that already hold a
                    // translation. For example, if converting the second of three replies fails,
                    // entry 0 keeps its translation and also carries the exception, while entries
                    // 1 and 2 are new results that hold only the exception.
                    for (int i = 0; i < results.Length; i++)
                    {
                        if (results[i] == null)
                        {
                            results[i] = new TranslationResult();
                        }
                        results[i].Exception = new MTException(ex.Message, ex.Message, ex);
                    }
                }
            }
            return results;
        }

        private string convertSegment2String(Segment segment)
        {
            // The two HTML modes differ only in the first flag passed to the converter, and any
            // other mode sends the segment's plain text.
            switch (options.GeneralSettings.FormattingAndTagUsage)
            {
                case FormattingAndTagsUsageOption.OnlyFormatting:
                    return SegmentHtmlConverter.ConvertSegment2Html(segment, false, true);
                case FormattingAndTagsUsageOption.BothFormattingAndTags:
                    return SegmentHtmlConverter.ConvertSegment2Html(segment, true, true);
                default:
                    return segment.PlainText;
            }
        }

        private Segment convertString2Segment(Segment originalSegment, string translatedText)
        {
            FormattingAndTagsUsageOption mode = options.GeneralSettings.FormattingAndTagUsage;
            Segment result;
            switch (mode)
            {
                // The HTML modes parse the reply against the source's inline tags, and every other
                // mode reads the reply as plain text.
                default:
                    result = SegmentBuilder.CreateFromString(translatedText);
                    break;
                case FormattingAndTagsUsageOption.OnlyFormatting:
                case FormattingAndTagsUsageOption.BothFormattingAndTags:
                    result = SegmentHtmlConverter.ConvertHtml2Segment(translatedText, originalSegment.ITags);
                    break;
            }
            // Tags are not sent in this mode, so every inline tag of the source is appended after
            // the translated text. For a source with two tags, the result is the translation
            // followed by both tags.
            if (mode == FormattingAndTagsUsageOption.OnlyFormatting)
            {
                SegmentBuilder sb = new SegmentBuilder();
                sb.AppendSegment(result);
                foreach (InlineTag iTag in originalSegment.ITags)
                {
                    sb.AppendInlineTag(iTag);
                }
                result = sb.ToSegment();
            }
            // Whitespace around tags is adjusted only when the tags actually went through the
            // model, which means BothFormattingAndTags mode with the setting turned on.
            if (options.GeneralSettings.NormalizeWhitespaceAroundTags)
            {
                if (mode == FormattingAndTagsUsageOption.BothFormattingAndTags)
                {
                    result = TagWhitespaceNormalizer.NormalizeWhitespaceAroundTags(originalSegment, result, srcLangCode, trgLangCode);
                }
            }
            return result;
        }

        /// <summary>
        /// One line a request, when logging is on: the language pair, the segment count and any error.
        /// </summary>
        private void logRequest(int segmentCount, string error)
        {
            loggingHelper?.Log($"{srcLangCode} -> {trgLangCode}, {segmentCount} segment(s)" + (error == null ? "" : $", error: {error}"));
        }
        
        public void StoreTranslation(TranslationUnit transunit)
        {
            // Storing is not supported, and the director reports StoringTranslationSupported as
            // false.
            throw new NotSupportedException();
        }

        public int[] StoreTranslation(TranslationUnit[] transunits)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
