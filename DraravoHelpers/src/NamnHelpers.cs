using System;
using System.Web;

namespace Draravo.Helpers
{
	public static class NamnHelpers
	{
		/// <summary>
		/// Returns null only when both parts are empty. The space is added whenever both are
		/// non-null, so ("X", "") gives "X ".
		/// </summary>
		public static string KomplettNamn(string fornamn, string efternamn)
		{
			if(StringHelpers.IsNullOrWhiteSpace(fornamn) && StringHelpers.IsNullOrWhiteSpace(efternamn))
				return null;

			var namn = fornamn ?? "";
			if(fornamn != null && efternamn != null)
				namn += " ";
			namn += efternamn;

			return namn;
		}

		/// <summary>
		/// Returnerar efternamnet från en sträng med namn där för- och efternamn separeras med blanksteg.
		/// </summary>
		/// <param name="komplettNamn"></param>
		/// <returns></returns>
		public static string Efternamn(this string komplettNamn)
		{
			if(StringHelpers.IsNullOrWhiteSpace(komplettNamn))
				return null;

			// Splits on single spaces, so double spaces produce empty words.
			var ordlistan = komplettNamn.Split(new char[] { ' ' });

			if(ordlistan.Length == 1)
				return null;

			// Everything after the first word counts as the surname. A single word gives null.
			var efternamnet = komplettNamn.Substring(ordlistan[0].Length + 1);
			return StringHelpers.FirstCharToUpper(efternamnet);
		}

		/// <summary>
		/// Returnerar förnamnet från en sträng med namn där för- och efternamn separeras med blanksteg.
		/// </summary>
		/// <param name="komplettNamn"></param>
		/// <returns></returns>
		public static string Fornamn(this string komplettNamn)
		{
			if(StringHelpers.IsNullOrWhiteSpace(komplettNamn))
				return null;

			// Trailing dots are trimmed from the first word, e.g. "J. Berg" gives "J".
			return StringHelpers.FirstCharToUpper(komplettNamn.Split(new char[] { ' ' })[0].TrimEnd(new char[] { '.' }));
		}

		/// <summary>
		/// Returnerar förnamnet plus ev. ett kommatecken, t.ex. För hälsningsändamål.
		/// </summary>
		/// <param name="komplettNamn"></param>
		/// <returns></returns>
		public static string Salut(this string komplettNamn)
		{
			var fornamn = Fornamn(komplettNamn);
			// An empty first name or a single initial falls back to the generic greeting.
			if(StringHelpers.IsNullOrWhiteSpace(fornamn) || fornamn.Length == 1)
			{
				return "Hej,";
			}
			else
			{
				return fornamn + ",";
			}
		}
	}
}
