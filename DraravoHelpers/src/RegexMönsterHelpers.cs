/*
 * Holds regular-expression pattern strings and two extension methods that test text against them.
 * The HTML patterns are built during type initialization from private pieces: an opening of "<"
 * with optional "!" and "/", a tag name, and a closing that matches attributes up to ">". The
 * variants that include comments put the tag pattern in a group that alternates with "<!--.*?-->".
 * The block-tag pattern uses a negative lookahead to exclude the inline names.
 */
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace Draravo.Helpers
{
	public static class RegexMönsterHelpers
	{
		public const string ValideraEpostadress = @"^([a-zA-Z0-9\-+]+([\.+_-][a-zA-Z0-9\-+]+)*)@(([a-zA-Z0-9\-+]+((\.|[-]{1,2})[a-zA-Z0-9\-+]+)*)\.(XN\-\-[a-zA-Z0-9]{2,50}|[a-zA-Z0-9]{2,50}))$";
		/// <summary>
		/// Six digits, an optional hyphen, then four digits, as in "123456-7890" or "1234567890".
		/// </summary>
		public const string ValideraOrgnrPersonnr = @"^[0-9]{6}-?[0-9]{4}$";
		/// <summary>
		/// Eight digits that start with 65 and end with 17, for example "65000017".
		/// </summary>
		public const string ValideraLaddaUppFilerÄrendenummer = @"^65[0-9]{4}17$";
		/// <summary>
		/// "  &lt;div" matches, while "&lt;/div" and "text&lt;" do not.
		/// </summary>
		public const string ValideraFörstaIckeWhitespaceteckenÄrEttMindreÄnteckenSomFöljsAvAnnatÄnEnSlash = @"^\s*<[^/]";
		public const string MatchaEnEllerFleraSökvägssekvenserTillGenereraSkaladBild = @"(Generera\/SkaladBild\/\d+\/\d+\/)+";

		/// <summary>
		/// The lookahead requires whitespace or "&gt;" after the name, so "b" does not match "br"
		/// or "body".
		/// </summary>
		private const string _inlinetaggar = @"(doctype|meta|b|i|em|u|strong|a|img|span|sub|sup)(?=[\s>])";

		private const string _startExklKommentarer = @"<!?\/?";
		/// <summary>
		/// Matches attributes, each with an optional value that is double-quoted, single-quoted or
		/// unquoted, then an optional "/" and the "&gt;".
		/// </summary>
		private const string _slutExklKommentarer = @"((\s+[\w-]+(\s*=?\s*(?:""(\s|\S)*?""|'(\s|\S)*?'|[^'"">\s]+))?)+\s*|\s*)\/?\s*>";

		public static bool ÄrGodkändEpostadress(this string epostadress)
		{
			// Null or blank input returns false before Regex.Match is called.
			if(epostadress.IsNullOrWhiteSpace())
				return false;

			var _match = Regex.Match(epostadress, ValideraEpostadress);
			return _match.Success;
		}

		public static bool FörstaIckeWhitespaceteckenÄrEttMindreÄnteckenSomFöljsAvAnnatÄnEnSlash(this string text)
		{
			if(text.IsNullOrWhiteSpace())
				return false;

			var _match = Regex.Match(text, ValideraFörstaIckeWhitespaceteckenÄrEttMindreÄnteckenSomFöljsAvAnnatÄnEnSlash);
			return _match.Success;
		}

		//# Mönster som även matchar HTML-kommentarer.
		private static string _startInklKommentarer = string.Format(@"({0}", _startExklKommentarer);
		/// <summary>
		/// Static fields initialize in textual order, so these two must stay above the public
		/// patterns that format them, or those patterns would format null as empty text.
		/// </summary>
		private static string _slutInklKommentarer = string.Format(@"{0})|<!--.*?-->", _slutExklKommentarer);

		/// <summary>
		/// Matchar alla förekomster av HTML-element, **INKLUSIVE kommentarer**, t.ex. i texten..
		/// </summary>
		public static string MatchaAllaHtmltaggar = string.Format(@"{0}\w+{1}", _startInklKommentarer, _slutInklKommentarer);
		/// <summary>
		/// Matchar alla förekomster av HTML-inline-element, **INKLUSIVE kommentarer**, t.ex. i texten.
		/// </summary>
		public static string MatchaAllaHtmlInlinetaggar = string.Format(@"{0}{1}{2}", _startInklKommentarer, _inlinetaggar, _slutInklKommentarer);
		/// <summary>
		/// Matchar alla förekomster av HTML-block-element, **EXKLUSIVE kommentarer**, t.ex. i texten.
		/// </summary>
		public static string MatchaAllaHtmlBlocktaggar = string.Format(@"{0}(?!{1})\w+{2}", _startExklKommentarer, _inlinetaggar, _slutExklKommentarer);
	}
}
