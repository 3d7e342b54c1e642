// Stand-in for memoQ's segment types: a segment is a row of formatted text runs and inline tags.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MemoQ.Addins.Common.DataStructures
{
	[Flags]
	public enum Formatting
	{
		None = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4
	}

	/// <summary>
	/// Tags are told apart by reference, as the converter maps them back to the same objects.
	/// </summary>
	public class InlineTag
	{
	}

	public class TextRun
	{
		public string Text { get; }

		public Formatting Formatting { get; }

		public TextRun(string text, Formatting formatting)
		{
			Text = text;
			Formatting = formatting;
		}
	}

	public class Segment
	{
		/// <summary>
		/// Each part is a TextRun or an InlineTag.
		/// </summary>
		public IReadOnlyList<object> Parts { get; }

		internal Segment(List<object> parts)
		{
			Parts = parts;
		}

		public string PlainText => string.Concat(Parts.OfType<TextRun>().Select(r => r.Text));

		public InlineTag[] ITags => Parts.OfType<InlineTag>().ToArray();
	}

	public class SegmentBuilder
	{
		private readonly List<object> parts = new List<object>();

		public static Segment CreateFromString(string text)
		{
			SegmentBuilder sb = new SegmentBuilder();
			sb.AppendString(text, Formatting.None);
			return sb.ToSegment();
		}

		public void AppendString(string text, Formatting formatting)
		{
			if (!string.IsNullOrEmpty(text))
			{
				parts.Add(new TextRun(text, formatting));
			}
		}

		public void AppendInlineTag(InlineTag tag)
		{
			parts.Add(tag);
		}

		public void AppendSegment(Segment segment)
		{
			parts.AddRange(segment.Parts);
		}

		public Segment ToSegment()
		{
			return new Segment(new List<object>(parts));
		}
	}
}
