// Stand-in for memoQ's segment utilities: the HTML form of a segment and the whitespace around tags.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MemoQ.Addins.Common.DataStructures;

namespace MemoQ.Addins.Common.Utils
{
	/// <summary>
	/// Formatting is written as b, i and u elements, each inline tag as &lt;it id="N"/&gt; with its
	/// index among the segment's tags.
	/// </summary>
	public static class SegmentHtmlConverter
	{
		private static readonly (Formatting Flag, string Name)[] elements = { (Formatting.Bold, "b"), (Formatting.Italic, "i"), (Formatting.Underline, "u") };

		public static string ConvertSegment2Html(Segment segment, bool includeTags, bool includeFormatting)
		{
			StringBuilder html = new StringBuilder();
			InlineTag[] tags = segment.ITags;
			foreach (object part in segment.Parts)
			{
				if (part is TextRun run)
				{
					string text = run.Text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
					foreach (var element in elements.Where(e => includeFormatting && run.Formatting.HasFlag(e.Flag)))
					{
						text = $"<{element.Name}>{text}</{element.Name}>";
					}
					html.Append(text);
				}
				else if (includeTags)
				{
					html.Append($"<it id=\"{Array.IndexOf(tags, part)}\"/>");
				}
			}
			return html.ToString();
		}

		/// <summary>
		/// Tag elements map back to the objects in itags by index; unknown elements are dropped.
		/// </summary>
		public static Segment ConvertHtml2Segment(string html, InlineTag[] itags)
		{
			SegmentBuilder sb = new SegmentBuilder();
			Formatting formatting = Formatting.None;
			foreach (string token in Regex.Split(html, "(<[^>]*>)"))
			{
				Match format = Regex.Match(token, @"^<(/?)([biu])>$");
				Match tag = Regex.Match(token, @"^<it id=""(\d+)""\s*/>$");
				if (format.Success)
				{
					Formatting flag = elements.First(e => e.Name == format.Groups[2].Value).Flag;
					formatting = format.Groups[1].Value == "/" ? formatting & ~flag : formatting | flag;
				}
				else if (tag.Success)
				{
					sb.AppendInlineTag(itags[int.Parse(tag.Groups[1].Value)]);
				}
				else if (!token.StartsWith("<"))
				{
					sb.AppendString(WebUtility.HtmlDecode(token), formatting);
				}
			}
			return sb.ToSegment();
		}
	}

	public static class TagWhitespaceNormalizer
	{
		/// <summary>
		/// Gives each tag of the target that the source holds too the whitespace that stands
		/// before and after it in the source.
		/// </summary>
		public static Segment NormalizeWhitespaceAroundTags(Segment source, Segment target, string srcLang, string trgLang)
		{
			List<object> sourceParts = source.Parts.ToList();
			List<object> parts = target.Parts.ToList();
			for (int i = 0; i < parts.Count; i++)
			{
				int s = sourceParts.IndexOf(parts[i]);
				if (parts[i] is InlineTag && s >= 0)
				{
					i += setSpace(parts, i - 1, false, getSpace(sourceParts, s - 1, false));
					setSpace(parts, i + 1, true, getSpace(sourceParts, s + 1, true));
				}
			}
			return new Segment(parts);
		}

		private static string getSpace(List<object> parts, int j, bool leading)
		{
			string text = j >= 0 && j < parts.Count && parts[j] is TextRun run ? run.Text : "";
			return leading ? text.Substring(0, text.Length - text.TrimStart().Length) : text.Substring(text.TrimEnd().Length);
		}

		/// <summary>
		/// Returns 1 when a run was inserted before the tag, which moves the tag one place on.
		/// </summary>
		private static int setSpace(List<object> parts, int j, bool leading, string space)
		{
			if (j >= 0 && j < parts.Count && parts[j] is TextRun run)
			{
				parts[j] = new TextRun(leading ? space + run.Text.TrimStart() : run.Text.TrimEnd() + space, run.Formatting);
				return 0;
			}
			if (space.Length == 0)
			{
				return 0;
			}
			parts.Insert(leading ? j : j + 1, new TextRun(space, Formatting.None));
			return leading ? 0 : 1;
		}
	}
}
