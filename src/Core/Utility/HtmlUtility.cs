using System;
using System.Net;
using System.Text.RegularExpressions;

namespace JalvaLix.Core.Utility
{
	public static class HtmlUtility
	{
		/// <summary>
		/// Order matters here. Paragraph and break tags become newlines before the remaining tags
		/// are stripped. Entities are decoded last so that an escaped "&amp;lt;b&amp;gt;" survives
		/// as text.
		/// </summary>
		public static string AsPlainText(this string source)
		{
			// Null stays null and empty stays empty.
			if (string.IsNullOrEmpty(source))
				return source;

			// normalize new lines
			source = StringUtility.NormalizeNewLines(source);

			// strip windows new lines for now, so that remaining linefeeds are the true newlines from the content
			// linefeed is what we actually want to display, not the <br> tags/empty <p> tags
			source = source.Replace(Environment.NewLine, string.Empty);

			// check for empty paragraphs
			source = Regex.Replace(source, "<\\s*p\\s*>\\s*<\\s*/\\s*p\\s*>", Environment.NewLine, RegexOptions.IgnoreCase | RegexOptions.Multiline);

			// check for paragraphs with blank space
			source = Regex.Replace(source, "<\\s*p\\s*>\\s*\\&nbsp;\\s*<\\s*/\\s*p\\s*>", Environment.NewLine, RegexOptions.IgnoreCase | RegexOptions.Multiline);

			// check for start paragraph at start
			source = Regex.Replace(source, "^(<\\s*p\\s*>)", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);

			// check for end paragraph at end
			source = Regex.Replace(source, "(<\\s*/\\s*p\\s*\\s*>)$", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);

			// check for paragraph start
			source = Regex.Replace(source, "<\\s*p\\s*>", Environment.NewLine, RegexOptions.IgnoreCase | RegexOptions.Singleline);

			// check for paragraph end
			source = Regex.Replace(source, "<\\s*/\\s*p\\s*\\s*>", Environment.NewLine, RegexOptions.IgnoreCase | RegexOptions.Singleline);

			// check for break
			source = Regex.Replace(source, "<\\s*br\\s*>", Environment.NewLine, RegexOptions.IgnoreCase);
			// Handles the self-closing forms "<br/>" and "<br />", which the pattern above does
			// not match.
			source = Regex.Replace(source, "<\\s*br\\s*/\\s*>", Environment.NewLine, RegexOptions.IgnoreCase);

			// check for list start
			source = Regex.Replace(source, "<\\s*li\\s*>", Environment.NewLine, RegexOptions.IgnoreCase);

			// strip html
			source = Regex.Replace(source, "<(.|\\n)*?>", string.Empty);

			// trim off ending \n (will be present if last text item was in a paragraph and we converted it to a \n)
			source = StringUtility.TrimEnd(source, Environment.NewLine);

			// convert remaining html entities (e.g. &amp;)
			source = WebUtility.HtmlDecode(source);

			// Example: "<p>a</p><p>b &amp; c</p>" becomes "a", two newlines, then "b & c".
			return source;
		}

		/// <summary>
		/// Encodes first so a literal "&lt;" in the text stays text. Each non-empty line becomes
		/// one paragraph.
		/// </summary>
		public static string AsHtml(this string source)
		{
			// Null and empty input come back without the trailing "<p></p>".
			if (string.IsNullOrEmpty(source))
				return source;

			// normalize html text
			source = WebUtility.HtmlEncode(source);

			// check if source as a double-carriage return
			// if it does, then we replace the lines that have 0 characters
			// with a non-breaking space (&nbsp;) and no breaks
			// *** BEFORE appending closing paragraph tags ***
			source = source.Replace(Environment.NewLine + Environment.NewLine + Environment.NewLine, Environment.NewLine + "&nbsp;" + Environment.NewLine);

			// split by line
			string[] lines = source.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

			// wrap lines in paragraphs and kill off double-carriages returns
			for (int i = 0; i < lines.Length; i++)
			{
				// remove any breaks
				lines[i] = lines[i].Replace(Environment.NewLine, string.Empty);

				// wrap in paragraph if we have content, else just do nothing
				lines[i] = (!string.IsNullOrEmpty(lines[i])) ? string.Format("<p>{0}</p>", lines[i]) : string.Empty;
			}

			// join back into a single string
			source = string.Join(string.Empty, lines);

			// finally, wrap the ending paragraph
			// each paragraph has a paragraph with whatever following it, so this ensures the end
			// type text doesn't directly follow close paragraph (</p>section in this right here</p>see?)
			source = string.Format("{0}<p></p>", source);

			// Example: "a", newline, "b" gives "<p>a</p><p>b</p><p></p>". Three newlines in a row
			// become a "<p>&nbsp;</p>" paragraph, since the "&nbsp;" is added after encoding.
			return source;
		}
	}
}
