/*
 * Classifies the current web request (local visitor by address prefix, admin area by URL, crawler
 * by several heuristics), turns on gzip or deflate output compression when the client accepts it,
 * and dumps a request as text for diagnostics. The parameterless overloads read
 * HttpContext.Current, so they need a live request context. The crawler check runs its tests in a
 * fixed order and returns at the first one that decides. ToRaw writes the start line, headers and
 * body in that order, then rewinds the input stream so later readers still see the body.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Http.Controllers;
using NetTools;

namespace Draravo.Helpers
{
    public static class RequestHelpers
    {
        /// <summary>
        /// Needs HttpContext.Current to be non-null, meaning it must run on a request thread.
        /// </summary>
        public static bool ÄrLokalEdisonbesökare()
        {
            return ÄrLokalEdisonbesökare(HttpContext.Current.Request);
        }

        public static bool ÄrLokalEdisonbesökare(this HttpRequest request)
        {
            return ÄrLokalEdisonbesökare(request.UserHostAddress);
        }

        public static bool ÄrLokalEdisonbesökare(string userHostAdress)
        {
            return userHostAdress.StartsWith("10.0.0.", StringComparison.Ordinal);
        }

        public static bool ÄrAdminläge()
        {
            return ÄrAdminläge(HttpContext.Current.Request);
        }

        public static bool ÄrAdminläge(this HttpRequest request)
        {
            // RawUrl includes the query string, so "/admin/" appearing in a query value also
            // counts.
            return ÄrAdminläge(request.RawUrl);
        }

        public static bool ÄrAdminläge(string url)
        {
            return url.ContainsCaseInsensitive("/admin/");
        }

        #region Crawleridentifering

        /// <summary>
        /// The tests run in order: browser capability, host signature, empty user agent, user-agent
        /// signature, then IP range. The first decisive test wins.
        /// </summary>
        public static bool ÄrCrawler(this HttpRequestBase request)
        {
            if(request == null)
                return false;

            if(request.Browser.Crawler)
                return true;

            // A missing or blank Host header returns false here, before the user-agent checks are
            // reached.
            string host = request.Headers["Host"]?.ToLowerInvariant();
            if(host.IsNullOrWhiteSpace())
                return false;

            foreach(string signatur in _crawlerHostSignaturer)
            {
                if(host.Contains(signatur))
                    return true;
            }

            // An absent or blank user agent is treated as a crawler.
            string userAgent = request.UserAgent?.ToLowerInvariant();
            if(userAgent.IsNullOrWhiteSpace())
                return true;

            foreach(string signatur in _crawlerUserAgentSignaturer)
            {
                // Substring match on the lowercased agent: "examplebot/1.0" matches "bot/".
                if(userAgent.Contains(signatur))
                    return true;
            }

            string ipAdress = request.UserHostAddress;
            // Addresses containing "::" (IPv6 forms) skip the range test and end as not a crawler.
            if(!ipAdress.Contains("::"))
            {
                IPAddress adress;
                if(IPAddress.TryParse(ipAdress, out adress))
                {
                    foreach(string intervall in _crawlerIPAddressRanges)
                    {
                        IPAddressRange range;
                        if(IPAddressRange.TryParse(intervall, out range) && range.Contains(adress))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Entries must be lowercase, because they are matched as substrings against the lowercased
        /// Host header.
        /// </summary>
        private static readonly string[] _crawlerHostSignaturer =
            {
                "4webmasters.org",
                "trafficmonetize.org"
            };

        /// <summary>
        /// Entries are matched as substrings of the lowercased user agent, so they must be
        /// lowercase, and short entries such as "crawl" also catch longer names.
        /// </summary>
        private static readonly string[] _crawlerUserAgentSignaturer =
            {
                "crawl", //Ex. Sogou web spider
                "robot", //Ex. Robosourcer, Sogou web spider
                "spider", //Ex. ScoutJet, Acoon-Robot4, Twitterbot
                "/bot", //Ex. Ltx71, Jyxobot      
                "bot/", //Ex. Baiduspider
                ".bot", //Ex. baiduspider (t.b.d.)
                "bot.", //Ex. baiduspider (t.b.d.)
                "-bot",
                "bot-", //Ex. MJ12bot (mycket spridd), BomboraBot
                " bot",
                "bot ", //Ex. Nutch Bot, Orthogaffe Crawler
                "miner", //Ex. MSNBOT_Media/1.0/Miner
                "googlebot", //Ex. Googlebot-Image/1.0, Googlebot/2.1
                "adsbot", //Ex. AwarioRssBot/2.0, Googlebot/2.1, 
                "bingbot",
                "msnbot", //Ex. msnbot/1.0, msnbot-media/1.1, msnbot-products/1.0, 
                "adidxbot", //MSN har ocksa ''adidxbot''
                "openlinkprofiler.org",
                "spbot", //Ex. Mozilla/5.0 (compatible; SPbot/2.3.10; OpenLinkProfiler.org/bot)
                "yahoo! slurp",
                "ahrefsbot",
                "tbot-nutch",
                "moreover",
                "opensiteexplorer",
                "java/", //Ex. Catbot (lite på industriell robot), Java/1.7.0_99, Java/1.7.0_80
                "genieo",
                "pricepi",
                "feedly",
                "flipboard",
                "eniro.com",
                "dlvr.it",
                "pingdom",
                "anturis",
                "majestic12",
                "mediapartners-google",
                "yandex",
                "wget",
                "libcurl",
                "libwww",
            };

        //IP-range ("Prefix + Subnetmask") anges enligt http://www.ipaddressguide.com/cidr
        private static readonly string[] _crawlerIPAddressRanges =
            {
                "104.40.0.0 - 104.47.255.255",
                "104.208.0.0 - 104.215.255.255",
                "168.61.0.0 - 168.63.255.255",
            };
        #endregion

        #region Komprimering

        /// <summary>
        /// The header is matched by substring, so "gzip, deflate" selects gzip: gzip is preferred
        /// whenever both appear. With neither present, the response is left untouched.
        /// </summary>
        public static void KomprimeraResponsenOmDetTillåts(HttpRequestBase request, HttpResponseBase response)
        {
            string acceptEncoding = request.Headers["Accept-Encoding"];
            if(acceptEncoding.IsNullOrWhiteSpace())
                return;

            acceptEncoding = acceptEncoding.ToLowerInvariant();

            if(acceptEncoding.Contains("gzip"))
            {
                // Removing before appending leaves exactly one Content-Encoding and one Vary
                // value, even if they were already set.
                response.Headers.Remove("Content-Encoding");
                response.AppendHeader("Content-Encoding", "gzip");
                response.Headers.Remove("Vary");
                response.AppendHeader("Vary", "Accept-Encoding");
                // Wraps the current filter, so any earlier filter still runs and its output gets
                // compressed.
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
            }
            else if(acceptEncoding.Contains("deflate"))
            {
                response.Headers.Remove("Content-Encoding");
                response.AppendHeader("Content-Encoding", "deflate");
                response.Headers.Remove("Vary");
                response.AppendHeader("Vary", "Accept-Encoding");
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
            }
        }

        #endregion

        #region Diagnostik

        /// <summary>
        /// Produces an HTTP-message-like text: the start line, one "Name: value" line per header, a
        /// blank line, then the body.
        /// </summary>
        public static string ToRaw(this HttpRequestBase request)
        {
            StringWriter writer = new StringWriter();
            _writeStartLine(request, writer);
            _writeHeaders(request, writer);
            _writeBody(request, writer);
            return writer.ToString();
        }

        private static void _writeStartLine(HttpRequestBase request, StringWriter writer)
        {
            writer.Write(request.HttpMethod);
            writer.Write(" " + request.Url);
            // SERVER_PROTOCOL supplies the version text, for example "HTTP/1.1".
            writer.WriteLine(" " + request.ServerVariables["SERVER_PROTOCOL"]);
        }

        private static void _writeHeaders(HttpRequestBase request, StringWriter writer)
        {
            foreach (var key in request.Headers.AllKeys)
            {
                writer.WriteLine(string.Format("{0}: {1}", key, request.Headers[key]));
            }
            // The blank line separates the headers from the body, as in an HTTP message.
            writer.WriteLine();
        }

        private static void _writeBody(HttpRequestBase request, StringWriter writer)
        {
            // leaveOpen: the request keeps its input stream for whatever reads the body next.
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8, true, 1024, true))
            {
                try
                {
                    // Reads from the stream's current position. The third constructor argument
                    // lets a byte-order mark override UTF-8.
                    var body = reader.ReadToEnd();
                    writer.WriteLine(body);
                }
                finally
                {
                    // Runs even if reading fails, so the stream is always rewound for later
                    // consumers.
                    reader.BaseStream.Position = 0;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the context or its argument dictionary is null. Otherwise
        /// each argument adds a line with its name and runtime type name, then its JSON or the
        /// Nulltext marker.
        /// </summary>
        public static string RequestContentObjectToJson(this HttpActionContext actionContext)
        {
            if (actionContext?.ActionArguments == null)
                return string.Empty;

            var stringBuilder = new StringBuilder();
            stringBuilder.Append($"");

            foreach (KeyValuePair<string, object> keyValuePair in actionContext.ActionArguments)
            {
                stringBuilder.Append(
                    $"Parametern '{keyValuePair.Key}' av typen '{(keyValuePair.Value?.GetType()?.Name).EllerNulltext(StringHelpers.Nulltext)}':" + StringHelpers.Radbyte(1) +
                    (keyValuePair.Value != null ? JsonNETHelpers.Serialisera(keyValuePair.Value, true) : StringHelpers.Nulltext) + StringHelpers.Radbyte(1));
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}
