using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace Draravo.Helpers
{
    /// <summary>
    /// Hjälpare för strängar.
    /// </summary>
    public static class StringHelpers
    {
        /// <summary>
        /// Hårt mellanslag (nbsp).
        /// </summary>
        public const char NbspChar = '\u00A0';

        /// <summary>
        /// Smalt hårt mellanslag (nnbsp).
        /// </summary>
        public const char NnbspChar = '\u202F';

        /// <summary>
        /// Mjukt bindestreck (shy).
        /// </summary>
        public const char ShyChar = '\u00AD';

        /// <summary>
        /// Det standardsträng som används för att ersätta null-värden.
        /// </summary>
        public const string Nulltext = "<null>";

        private static string _radbyte = Environment.NewLine;

        private static char[] _skiljeteckenSökväg = new[] { '\\' };

        /// <summary>
        /// Skapa radbytningar.
        /// </summary>
        public static string Radbyten(this int antal)
        {
            var retur = new StringBuilder();

            while (antal-- > 0)
            {
                retur.Append(_radbyte);
            }

            return retur.ToString();
        }

        /// <summary>
        /// Skapa radbytningar.
        /// </summary>
        public static string Radbyte(this int antal) => antal.Radbyten();

        /// <summary>
        /// Är strängen null, tom eller bara blanktecken?
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string strängen)
        {
            return string.IsNullOrWhiteSpace(strängen);
        }

        /// <summary>
        /// Är strängen null eller tom?
        /// </summary>
        public static bool IsNullOrEmpty(this string strängen)
        {
            return string.IsNullOrEmpty(strängen);
        }

        /// <summary>
        /// Kapa av strängen till maxantal tecken.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (maxLength < 0)
                maxLength = 0;
            return (!string.IsNullOrEmpty(value) && value.Length > maxLength) ? value.Substring(0, maxLength) : value;
        }
        
        /// <summary>
        /// Returnerar tecknet/tecknen längst vänsterut från strängen.
        /// </summary>
        /// <param name="value">Strängen att ta tecknet/tecknen ifrån.</param>
        /// <param name="length">Antalet tecken.</param>
        public static string Left(this string value, int length) => StringHelpers.Truncate(value, length);

        /// <summary>
        /// Returnerar tecknet/tecknen längst högerut från strängen.
        /// </summary>
        /// <param name="value">Strängen att ta tecknet/tecknen ifrån.</param>
        /// <param name="length">Antalet tecken.</param>
        public static string Right(this string value, int length)
        {
            if (IsNullOrEmpty(value)) { return String.Empty; }
            if (length < 0) { length = 0; }
            return value.Length <= length ? value : value.Substring(value.Length - length);
        }

        /// <summary>
        /// Avgör om strängen innehåller den givna strängen, utan hänsyn till skiftläge.
        /// </summary>
        public static bool ContainsCaseInsensitive(this string text, string deltext)
        {
            if (text == null || deltext == null) return false;
            return (CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, deltext, CompareOptions.IgnoreCase) != -1);
        }

        /// <summary>
        /// Avgör om strängen börjar med den givna strängen, utan hänsyn till skiftläge.
        /// </summary>
        public static bool StartsWithCaseInsensitive(this string text, string deltext)
        {
            if (text == null || deltext == null) return false;
            if (deltext.Length == 0) return true;
            return (CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, deltext, CompareOptions.IgnoreCase) == 0);
        }

        /// <summary>
        /// Avgör om strängen slutar med den givna strängen, utan hänsyn till skiftläge.
        /// </summary>
        public static bool EndsWithCaseInsensitive(this string text, string deltext)
        {
            if (text == null || deltext == null) return false;
            if (deltext.Length == 0) return true;
            int textLängd = text.Length;
            int deltextLängd = deltext.Length;
            if (deltextLängd > textLängd) return false;
            int textIndex = CultureInfo.CurrentCulture.CompareInfo.LastIndexOf(text, deltext, CompareOptions.IgnoreCase);
            return (textIndex == textLängd - deltextLängd);
        }

        /// <summary>
        /// Ersätt alla förekomster av givet deltext med deltextErsättsMed, utan hänsyn till skiftläge.
        /// </summary>
        public static string ReplaceCaseInsensitive(this string text, string deltext, string deltextErsättsMed)
        {
            if (text == null || deltext == null || deltextErsättsMed == null) return text;
            string deltextInsensitive = Regex.Escape(deltext);
            string retur = Regex.Replace(text, deltextInsensitive, deltextErsättsMed, RegexOptions.IgnoreCase);
            return retur;
        }

        /// <summary>
        /// Byt ut första bokstäven mot dess versaliserade form.
        /// </summary>
        public static string FirstCharToUpper(this string value)
        {
            if (value == null)
                return null;
            if (value.Length == 0)
                return value;
            char[] charArray = value.ToCharArray();
            charArray[0] = char.ToUpper(charArray[0], CultureInfo.CurrentCulture);
            return new string(charArray);
        }

        /// <summary>
        /// Sträng för bool.
        /// </summary>
        public static string BoolTillJaNejText(this bool värde) => värde ? "Ja" : "Nej";

        /// <summary>
        /// Sträng för bool.
        /// </summary>
        public static string BoolTillJaNejText(this string värde)
        {
            switch (värde)
            {
                case "true":
                case "True":
                    return "Ja";
                case "false":
                case "False":
                    return "Nej";
                default:
                    return värde;
            }
        }

        /// <summary>
        /// Returnerar MD5-hashen för strängen.
        /// </summary>
        public static string MD5Hash(this string data)
        {
            var md5Hasher = MD5.Create();
            var hashed = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(data ?? ""));
            var hasSträngen = BitConverter.ToString(hashed);
            var utanProblematiskaTecken = hasSträngen.Replace("-", "");
            var lowerCase = utanProblematiskaTecken.ToLower();
            return lowerCase;
        }

        /// <summary>
        /// Returnerar en ut från EWP verifierbar hash för denna sträng.
        /// </summary>
        public static string EwpHash(this string sträng) => (sträng + "<EWP_HASH_SALT>").MD5Hash();

        /// <summary>
        /// Returnerar en ut från EWP verifierbar hash för detta objekt.
        /// </summary>
        public static string EwpHash(this object objekt)
        {
            var json = objekt.Serialisera(false);
            return json.EwpHash();
        }

        /// <summary>
        /// Returnerar e-postadressen med . och @ ersatta med * respektive !.
        /// </summary>
        public static string TillFördunkladEpostadress(this string epostadress)
        {
            return epostadress?.Replace(".", "*")?.Replace("@", "!");
        }

        /// <summary>
        /// Returnerar e-postadressen med * och ! (eller %21) ersatta med . respektive @.
        /// </summary>
        public static string FrånFördunkladEpostadress(this string fördunkladEpostadress)
        {
            return fördunkladEpostadress?.Replace("*", ".").Replace("!", "@").Replace("%21", "@");
        }

        /// <summary>
        /// Avgör först om den givna e-postadressen är fördunklad eller inte, och avfördunklar den sedan ifall den är fördunklad.
        /// </summary>
        public static string FrånEpostadressSomKanskeÄrFördunklad(this string epostadressSomKanskeÄrFördunklad)
        {
            if (epostadressSomKanskeÄrFördunklad == null) return null;
            return epostadressSomKanskeÄrFördunklad.ÄrFördunkladEpostadress() ? epostadressSomKanskeÄrFördunklad.FrånFördunkladEpostadress() : epostadressSomKanskeÄrFördunklad;
        }

        /// <summary>
        /// Är strängen en giltig e-postadress där asterisk * står i stället för . och ! eller &#x0025;21 i stället för @?
        /// </summary>
        public static bool ÄrFördunkladEpostadress(this string epostadressSomKanskeÄrFördunklad)
        {
            if (epostadressSomKanskeÄrFördunklad.IsNullOrWhiteSpace()) return false;
            string mönster = RegexMönsterHelpers.ValideraEpostadress;
            mönster = mönster.Replace("\\.", "\\*"); // Ersätt punkt med asterisk i mönstret.
            mönster = mönster.Replace("@", "(\\!|%21)"); // Ersätt snabel-a med !/&#x0025;21 i mönstret.
            var match = Regex.Match(epostadressSomKanskeÄrFördunklad, mönster);
            return match.Success;
        }
        
        /// <summary>
        /// Returnera ny url utan eventuella standardiserade marknadsföringsparametrar (vilket är nödvändigt då vi lägger till marknadsföringsparametrar
        /// med standardmallar vid exempelvis migrering av länkar till bubblor).
        /// </summary>
        public static string UtanEventuellaUtmparametrar(this string url, bool taÄvenBortAdWordsAutoTagging = false)
        {
            if (url == null) return null;
            url = Regex.Replace(url, "(&|%26)?(utm_source|utm_medium|utm_campaign|utm_content|utm_term|utmext_uid" + (taÄvenBortAdWordsAutoTagging ? "|gclid" : "") + ")(=|%3D).*?(?=&|%26|$)", "", RegexOptions.IgnoreCase);
            url = Regex.Replace(url, "(?'fragetecken'\\?|%3F)(&|%26)", "${fragetecken}", RegexOptions.IgnoreCase);
            url = Regex.Replace(url, "(\\/|%2F)(?'fragetecken'\\?|%3F)", "${fragetecken}", RegexOptions.IgnoreCase);
            url = Regex.Replace(url, "(\\?|%3F)(s|S)*$", "", RegexOptions.IgnoreCase);
            return url;
        }

        /// <summary>
        /// URL-encodar varje segment av sökvägen var för sig så att snedstrecken mellan segmenten behålls okodade,
        /// mellanslag blir %20 och resultatet returneras med gemener.
        ///  </summary>
        public static string TillUrlEncodedUrlPathMenBehållSnedstreckOkodade(this string urlPath)
        {
            if (urlPath == null) return null;
            if (urlPath.IsNullOrWhiteSpace()) return String.Empty;
            if (urlPath.Contains('%')) throw new ArgumentException($"Parametern '{nameof(urlPath)}' ('{urlPath}') får inte redan vara URL-encodad (innehålla tecknet '%').");
            var segment = urlPath.Split('/');
            for (int i = 1; i <= segment.Length; i++)
            {
                segment[i - 1] = HttpUtility.UrlEncode(segment[i - 1]);
                // Ersätt '+' som UrlEncode använder för mellanslag med %20.
                segment[i - 1] = segment[i - 1].Replace("+", "%20");
            }
            urlPath = String.Join("/", segment);
            return urlPath.ToLowerInvariant();
        }

        /// <summary>
        /// URL-encodad Base64.
        /// </summary>
        public static string TillUrlEncodedBase64<T>(this T data) => HttpUtility.UrlEncode(TillBase64(data));

        /// <summary>
        /// Base64.
        /// </summary>
        public static string TillBase64<T>(this T data)
        {
            string json;
            if (typeof(T) == typeof(string))
            {
                // En sträng kodas som den är, utan JSON-serialisering.
                json = data?.ToString();
            }
            else
            {
                var settings = new JsonSerializerSettings {
                    Converters = new[] { new JsonNETHelpers.IHtmlStringConverter() }
                    , PreserveReferencesHandling = PreserveReferencesHandling.None
                    , NullValueHandling = NullValueHandling.Include
                    , DefaultValueHandling = DefaultValueHandling.Ignore
                    , Formatting = Formatting.None
                    , TypeNameHandling = TypeNameHandling.None
                    , ReferenceLoopHandling = ReferenceLoopHandling.Error
                    , DateFormatHandling = DateFormatHandling.IsoDateFormat
                    , DateTimeZoneHandling = DateTimeZoneHandling.Unspecified
                    , StringEscapeHandling = StringEscapeHandling.Default
                };
                json = JsonConvert.SerializeObject(data, settings);
            }
            var plainTextBytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
            var base64 = System.Convert.ToBase64String(plainTextBytes);
            return base64;
        }

        /// <summary>
        /// Avkoda Base64.
        /// </summary>
        public static string FrånBase64(this string base64)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64 ?? string.Empty);
            var json = Encoding.UTF8.GetString(base64EncodedBytes);
            return json;
        }

        /// <summary>
        /// Avkoda och deserialisera Base64.
        /// </summary>
        public static T FrånBase64<T>(this string base64) where T : class, new()
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64 ?? string.Empty);
            var json = Encoding.UTF8.GetString(base64EncodedBytes);
            var retur = json.Deserialisera<T>();
            return retur;
        }

        /// <summary>
        /// Avkoda från URL-encodad Base64.
        /// </summary>
        public static string FrånUrlEncodedBase64_Använd_normalt_frånBase64_istället(string data) => FrånBase64(HttpUtility.UrlDecode(data));

        /// <summary>
        /// Avkoda och deserialisera från URL-encodad Base64.
        /// </summary>
        public static T FrånUrlEncodedBase64_Använd_normalt_frånBase64_istället<T>(string data) where T : class, new() => FrånBase64<T>(HttpUtility.UrlDecode(data));

        /// <summary>
        /// Metoden kollar först om strängen ens är base64-kandidat (inte är null eller tom; längd utan mellanslag delbar med 4), sedan försöker den konvertera den med C#s inbyggda converter.
        /// </summary>
        public static bool ÄrBase64(this string base64String)
        {
            bool ärBase64;
            if (IsNullOrEmpty(base64String) || base64String.Replace(" ", "").Length % 4 != 0)
            {
                ärBase64 = false;
            }
            else
            {
                try
                {
                    System.Convert.FromBase64String(base64String);
                    ärBase64 = true;
                }
                catch (FormatException)
                {
                    ärBase64 = false;
                }
            }

            return ärBase64;
        }

        public static MvcHtmlString SkapaUrlSegmentMedHash<T>(T data)
        {
            var dataBase64 = data.TillBase64();
            var urlSegment = $"{HttpUtility.UrlEncode(dataBase64)}/{HttpUtility.UrlEncode(dataBase64.EwpHash())}";
            return MvcHtmlString.Create(urlSegment);
        }

        /// <summary>
        /// d = data, h = hash.
        /// </summary>
        public static MvcHtmlString SkapaQueryStringParametrarMedHash<T>(T data)
        {
            var dataBase64 = data.TillBase64();
            var urlSegment = $"d={HttpUtility.UrlEncode(dataBase64)}&h={HttpUtility.UrlEncode(dataBase64.EwpHash())}";
            return MvcHtmlString.Create(urlSegment);
        }

        /// <summary>
        /// "dataBase64/hash".
        /// </summary>
        public static bool UrlSegmentMedHashÄrOförändrat(string urlSegmentMedHash)
        {
            if (urlSegmentMedHash == null) return false;
            var dataBase64 = urlSegmentMedHash.Split('/');
            if (dataBase64.Length != 2) return false;
            return DataMedHashÄrOförändrat(dataBase64[0], dataBase64[1]);
        }

        public static bool DataMedHashÄrOförändrat(string dataBase64, string hash)
        {
            var ewpHash = dataBase64.EwpHash();
            return ewpHash.Equals(hash);
        }
        
        public static string EllerStreck(this string data) => IsNullOrWhiteSpace(data) ? "-" : data;

        public static string EllerTomtext(this string data, string tomtext = "(tom)") => IsNullOrWhiteSpace(data) ? tomtext : data;

        public static string EllerNulltext(this string data, string nulltext = Nulltext) => data ?? nulltext;
        
        /// <summary>
        /// Returnerat innehåll markeras av Razor som färdigt att visa, alltså inte URL-encoding eller något annat ska göras av Razor.
        ///
        /// Visar precis den data som anges i <paramref name="data"/>.
        /// </summary>
        public static MvcHtmlString SomRåHtml(this string data)
        {
            if (data == null) data = String.Empty;
            return MvcHtmlString.Create(data);
        }

        /// <summary>
        /// Returnerat innehåll markeras av Razor som färdigt html-innehåll att visa, alltså inte URL-encoding eller något annat ska göras av Razor.
        ///
        /// Tomrader och dubbla br-taggar blir styckebrytningar, texten formateras typografiskt och innehållet omsluts vid behov av ett stycke.
        /// Resultatet valideras som HTML.
        /// </summary>
        public static MvcHtmlString TillKomplettHtml(this string data)
        {
            if (data == null)
            {
                return MvcHtmlString.Create("<p></p>");
            }

            data = Regex.Replace(data, "((\\s*(\\r\\n|\\n|\\n\\r){1}\\s*){2,}(?!\\s*$))|(\\s*<br\\s*\\/?\\s*>\\s*<br\\s*\\/?\\s*?>\\s*)", string.Format("{0}</p>{1}<p>{2}\t", _radbyte, _radbyte, _radbyte), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = data._tillKomplettInlineHtmlHelper().ToString();

            string htmlUtanInlinetaggar = data.TaBortAllaHtmlInlinetaggar();
            if (!RegexMönsterHelpers.FörstaIckeWhitespaceteckenÄrEttMindreÄnteckenSomFöljsAvAnnatÄnEnSlash(htmlUtanInlinetaggar))
            {
                // Omslut innehållet med ett stycke om det inte redan börjar med en blocktagg.
                data = $"<p>{_radbyte}\t{data}{_radbyte}</p>{_radbyte}";
            }

            // Stöd för kompakta listor.
            data = data.ReplaceCaseInsensitive($"<ul>", $"<ul class=\"bomblista kompakt\">").ReplaceCaseInsensitive($"<ol>", $"<ol class=\"punktlista kompakt\">");

            ÄrGodkändHtml(data, out var felbeskrivning, true);
            return MvcHtmlString.Create(data);
        }

        /// <summary>
        /// Returnerat innehåll markeras av Razor som färdigt html-innehåll att visa, alltså inte URL-encoding eller något annat ska göras av Razor.
        ///
        /// Texten formateras typografiskt och resultatet valideras som HTML.
        /// </summary>
        public static MvcHtmlString TillKomplettInlineHtml(this string data)
        {
            MvcHtmlString retur = data._tillKomplettInlineHtmlHelper();
            // Validera innehåll som utlovat.
            ÄrGodkändHtml(retur.ToString(), out var felbeskrivning, true);
            return retur;
        }

        /// <summary>
        /// Hjälpmetod för TillKomplettHtml och TillKomplettInlineHtml som formaterar <paramref name="data"/> typografiskt, utan validering.
        /// </summary>
        private static MvcHtmlString _tillKomplettInlineHtmlHelper(this string data)
        {
            if (data == null)
            {
                return MvcHtmlString.Create("");
            }

            data = Regex.Replace(data, "([^\\-\\s])(--)([^\\-\\s])", "$1&shy;$3", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "([^\\+\\s])(\\+\\+)([^\\+\\s])", "$1&nbsp;$3", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "([^\\+\\-\\s])(\\+-)([^\\+\\-\\s])", "$1&#8239;$3", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "((^|[^*])\\*)([^*\\s][^*]*?[^*\\s]|[^*\\s])(\\*($|[^*]))", "$2<i>$3</i>$5", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            data = Regex.Replace(data, "(^|\\s+)(b)l((\\s)|(\\&nbsp;))a( +?|\\.)", "$1$2l.a. ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "(^|\\s+)(t)((\\s)|(\\&nbsp;))ex( +?|\\.)", "$1$2.ex. ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "(^|\\s+)(d)((\\s*)|(\\&nbsp;)|(\\xA0)|\\.)v\\3s( +|(\\.? +))", "$1$2.v.s. ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "(^|\\s+)(p)((\\s*)|(\\&nbsp;)|(\\xA0)|\\.)g\\3a( +|(\\.? +))", "$1$2.g.a. ", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            data = Regex.Replace(data, "(\\s+)([0-9])(\\s+)", "$1$2&nbsp;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "(\\S+?([.,;!?]| -| –))(\\s+)([a-ö0-9])\\s+", "$1$3$4&nbsp;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "(^|\\s+)\"((?:\\S|\\s)*?)\"", "$1”$2”", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            data = Regex.Replace(data, "(^|\\s+)-(?= )", "$1–", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return MvcHtmlString.Create(data);
        }

        /// <summary>
        /// Ta bort taggar för inline-element, exempelvis <c>&lt;b&gt;</c> och <c>&lt;a href="localhost"&gt;</c>.
        /// </summary>
        public static string TaBortAllaHtmlInlinetaggar(this string html)
        {
            if (html == null) return null;
            string retur = Regex.Replace(html, RegexMönsterHelpers.MatchaAllaHtmlInlinetaggar, "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return retur;
        }

        /// <summary>
        /// Ersätt taggar för block-element med mellanrum, exempelvis <c>&lt;p&gt;</c> och <c>&lt;h3&gt;</c>.
        /// </summary>
        public static string ErsättAllaHtmlBlocktaggarMedMellanslag(this string html)
        {
            if (html == null) return null;
            string retur = Regex.Replace(html, RegexMönsterHelpers.MatchaAllaHtmlBlocktaggar, " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return retur;
        }

        /// <summary>
        /// Ta bort taggar för inline-element och ersätt taggar för block-element med mellanrum.
        /// </summary>
        public static string StädaBortAllaHtmltaggar(this string html)
        {
            if (html == null) return null;
            return html.TaBortAllaHtmlInlinetaggar().ErsättAllaHtmlBlocktaggarMedMellanslag();
        }
        
        /// <summary>
        /// Returnera ren text (ej HTML) på en rad.
        /// </summary>
        public static string TillRenText(this MvcHtmlString html, int maxLängd = 0, bool behållNbspOchShy = true)
        {
            return TillRenText(html?.ToString(), maxLängd, behållNbspOchShy);
        }

        /// <summary>
        /// Returnera ren text (ej HTML) på en rad.
        /// </summary>
        public static string TillRenText(this string htmlEllerHtml_ih, int maxLängd = 0, bool behållNbspOchShy = true)
        {
            if (htmlEllerHtml_ih == null) return String.Empty;

            htmlEllerHtml_ih = htmlEllerHtml_ih._tillKomplettInlineHtmlHelper().ToString();
            htmlEllerHtml_ih = htmlEllerHtml_ih.Replace(NbspChar.ToString(), "&nbsp;").Replace(NnbspChar.ToString(), "&#8239;").Replace(ShyChar.ToString(), "&shy;");
            htmlEllerHtml_ih = htmlEllerHtml_ih.ReplaceCaseInsensitive("&nbsp;", "&nbsp;").ReplaceCaseInsensitive("&shy;", "&shy;");

            // Städa bort alla taggar för block- och inline-element.
            htmlEllerHtml_ih = htmlEllerHtml_ih.StädaBortAllaHtmltaggar();

            // Slå ihop följder av &nbsp; respektive &#8239; med omgivande blanktecken till en enda förekomst.
            htmlEllerHtml_ih = Regex.Replace(htmlEllerHtml_ih, "(\\s*(&nbsp;)+\\s*)+", "&nbsp;", RegexOptions.IgnoreCase);
            htmlEllerHtml_ih = Regex.Replace(htmlEllerHtml_ih, "(\\s*(&#8239;)+\\s*)+", "&#8239;", RegexOptions.IgnoreCase);
            
            // Ersätt 1..n förekomster av vitt utrymme med ett mellanslag.
            htmlEllerHtml_ih = Regex.Replace(htmlEllerHtml_ih, "\\s+", " ", RegexOptions.IgnoreCase);

            // Behåll eller ta bort hårda mellanslag och mjuka bindestreck.
            if (behållNbspOchShy)
            {
                htmlEllerHtml_ih = Regex.Replace(htmlEllerHtml_ih, "(\\s+)([0-9])(\\s+)", "$1$2&nbsp;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                htmlEllerHtml_ih = Regex.Replace(htmlEllerHtml_ih, "(\\S+?([.,;!?]| -| –))(\\s+)([a-ö0-9])\\s+", "$1$3$4&nbsp;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            else
            {
                htmlEllerHtml_ih = htmlEllerHtml_ih.Replace("&nbsp;", " ").Replace("&#8239;", " ").Replace("&shy;", "");
            }

            // Avkoda HTML-entiteter.
            htmlEllerHtml_ih = WebUtility.HtmlDecode(htmlEllerHtml_ih);
            htmlEllerHtml_ih = htmlEllerHtml_ih.Trim();

            // Förkorta innehåll längre än maxlängd.
            if (maxLängd > 0 && htmlEllerHtml_ih.Length > maxLängd)
            {
                htmlEllerHtml_ih = htmlEllerHtml_ih.Substring(0, maxLängd - 1);

                // Kapa vid sista hela ordet om det finns ett mellanslag nära slutet.
                var indexSistaMellanslaget = htmlEllerHtml_ih.LastIndexOf(' ');
                if (indexSistaMellanslaget != -1 && indexSistaMellanslaget != htmlEllerHtml_ih.Length - 1 && indexSistaMellanslaget >= htmlEllerHtml_ih.Length - 1 - 20) {
                    htmlEllerHtml_ih = htmlEllerHtml_ih.Remove(indexSistaMellanslaget);
                }
                
                // Trimma bort skiljetecken och blanksteg på slutet.
                htmlEllerHtml_ih = htmlEllerHtml_ih.TrimEnd('.', ',', ';', '?', '!', '-', '–', '"', '”', ' ');
                htmlEllerHtml_ih = htmlEllerHtml_ih.Trim();
                // Lägg till en avslutande ellips.
                htmlEllerHtml_ih += "…";
            }

            return htmlEllerHtml_ih;
        }


        
        /// <summary>
        /// Om <paramref name="filnamnMedSökväg"/> är "c:\huvudmapp\undermapp\data.txt" vill vi endast ha "data.txt".
        /// </summary>
        public static string BaraFilnamnet(string filnamnMedSökväg)
        {
            if (filnamnMedSökväg == null) return String.Empty;
            var delar = filnamnMedSökväg.Split(_skiljeteckenSökväg);
            return delar[delar.Length - 1];
        }

        /// <summary>
        /// Om <paramref name="filnamnMedSökväg"/> är "c:\huvudmapp\undermapp\data.txt" vill vi endast ha "c:\huvudmapp\undermapp".
        /// </summary>
        public static string BaraSökvägen(string filnamnMedSökväg)
        {
            if (filnamnMedSökväg == null) return String.Empty;
            var delar = filnamnMedSökväg.Split(_skiljeteckenSökväg);
            return String.Join(_skiljeteckenSökväg[0].ToString(), delar, 0, delar.Length - 1);
        }

        /// <summary>
        /// Gravatar-URL.
        /// </summary>
        public static MvcHtmlString GravatarUrl(string mejladress, int storlek)
        {
            var hash = (mejladress ?? "saknas").MD5Hash();
            return MvcHtmlString.Create($"https://www.gravatar.com/avatar/{hash}?s={storlek}&d=mm");
        }

        /// <summary>
        /// Går HTML-fragmentet att tolka i strikt läge?
        /// </summary>
        public static bool ÄrGodkändHtml(this string htmlfragment)
        {
            return _ärGodkändHtmlHelper(htmlfragment, out var felbeskrivning);
        }

        /// <summary>
        /// Går HTML-fragmentet att tolka i strikt läge?
        /// </summary>
        public static bool ÄrGodkändHtml(this string htmlfragment, out string outFelbeskrivning)
        {
            return _ärGodkändHtmlHelper(htmlfragment, out outFelbeskrivning);
        }

        public static bool ÄrGodkändHtml(this string htmlfragment, out string outFelbeskrivning, bool throwExceptionOmInteGodkänd)
        {
            return _ärGodkändHtmlHelper(htmlfragment, out outFelbeskrivning, throwExceptionOmInteGodkänd);
        }

        private static bool _ärGodkändHtmlHelper(this string htmlfragment, out string outFelbeskrivning, bool throwExceptionOmInteGodkänd = false)
        {
            outFelbeskrivning = String.Empty;
            if (htmlfragment == null)
            {
                outFelbeskrivning = "Strängvärdet är null, vilket inte betraktas som godkänd HTML.";
                return false;
            }

            var parserOptions = new HtmlParserOptions { IsStrictMode = true };
            var htmlParser = new HtmlParser(parserOptions);
            var godkändOutermostHtml = htmlfragment.Contains("<!DOCTYPE") ? htmlfragment : $"<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\"/></head><body>{_radbyte}{htmlfragment}{_radbyte}</body></html>";
            IHtmlDocument utdata;
            try
            {
                utdata = htmlParser.ParseDocument(godkändOutermostHtml);
            }
            catch (Exception ex)
            {
                outFelbeskrivning = ex.Message;
                if (throwExceptionOmInteGodkänd)
                {
                    throw new Exception(outFelbeskrivning);
                }
                return false;
            }
            return true;
        }
        
        #region Url

        /// <summary>
        /// Gör ett URL-vänligt namn av en sträng genom att ersätta eller ta bort ogiltiga tecken, med enkel ASCII-förenkling.
        /// Snedstreck behålls. Ej för html-fragment!
        /// </summary>
        public static string TillAsciiUrlMedBibehållnaSnedstreck(this string fragment)
        {
            var retur = fragment.ToLower();
            retur = Regex.Replace(retur, "(?<=\\d| )[,\\.](?=\\d)", "-komma-");
            retur = Regex.Replace(retur, "(?<=\\d) (?=\\d)", "");

            // Ersätt problematiska tecken med streck eller ord, exempelvis nbsp, mellanslag, punkt, etc.
            retur = retur.Replace(NbspChar, '-').Replace("&nbsp;", "-")
                .Replace(ShyChar.ToString(), "").Replace("&shy;", "")
                .Replace(' ', '-').Replace('.', '-').Replace(',', '-').Replace(':', '-').Replace(';', '-').Replace('!', '-').Replace('?', '-')
                .Replace("–", "--").
                Replace("\\", "-").Replace("&", $"-och-").Replace("%", $"-procent-").Replace("@", $"-snabela-").Replace("=", $"-lika-med-").Replace("+", "-plus-")
                .Replace("§", "-paragrafen-").Replace(">", "-större-än-").Replace("<", "-mindre-än-");

            // Ersätt å, ä, ö med flera med motsvarande ASCII-tecken.
            retur = retur.Replace('å', 'a').Replace('ä', 'a').Replace('ö', 'o').Replace('é', 'e').Replace('à', 'a').Replace('ü', 'u');

            // Ersätt 1..n förekomster av - med -.
            retur = Regex.Replace(retur, "-+", "-");

            // Ta bort alla övriga tecken.
            retur = Regex.Replace(retur, "[^a-z0-9\\(\\)\\/\\-]", "");

            // Ta bort streck i början och slutet.
            retur = Regex.Replace(retur, "^-+|-+$", "");
            
            return retur;
        }

        /// <summary>
        /// Gör ett asciifierat URL-namn av <paramref name="fragment"/>, 
        /// exempelvis omvandlas "Borgmästaren<br />Och Fru '96" till "borgmastaren-och-fru-96".
        /// </summary>
        public static string TillAsciiUrl(this string fragment)
        {
            var retur = fragment.ToLower()
                .Replace("<b>", "").Replace("</b>", "").Replace("<i>", "").Replace("</i>", "").Replace("<strong>", "").Replace("</strong>", "").Replace("<em>", "").Replace("</em>", "").Replace("<u>", "").Replace("</u>", "")
                .Replace("<br/>", " ").Replace("<br />", " ");
            // Ersätt även snedstreck med bindestreck.
            return retur.Replace("/", "-").TillAsciiUrlMedBibehållnaSnedstreck();
        }
        #endregion
    }
}
