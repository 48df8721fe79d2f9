/*
 * Checks the helper library. It covers file-backed settings objects that write a default file on
 * first read, a JSON dump of action arguments and a strict HTML check. It also covers HTML tables
 * built from an object with an optional older one to compare, surname extraction, and the raw dump
 * of a request with the gzip decision for its response. The small classes at the top are fakes for
 * these tests: a settings object, a nested row, a POST request that accepts gzip, and a response
 * that records its headers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Http.Controllers;
using Draravo.Helpers;
using Draravo.Helpers.Models;
using Xunit;

namespace Tests
{
    public class Filobjekttest : IFilobjekt
    {
        /// <summary>
        /// This is a public field, not a property, yet the first test shows that it is saved and
        /// read back.
        /// </summary>
        public string Namn = "Standard";
        public string FilensFysiskaSökväg { get; set; } = "Filobjekttest";
    }

    public class Rad
    {
        public string Namn { get; set; }
        public IHtmlString Not { get; set; }
        public Rad Under { get; set; }
        public string Sist { get; set; }
    }

    public class Anrop : HttpRequestBase
    {
        public override string HttpMethod => "POST";
        public override Uri Url => new Uri("http://localhost/api/Invoice");
        public override NameValueCollection ServerVariables { get; } = new NameValueCollection();
        /// <summary>
        /// Accepting gzip here is what lets the compression helper switch on in the last test.
        /// </summary>
        public override NameValueCollection Headers { get; } = new NameValueCollection { ["Accept-Encoding"] = "gzip" };
        public override Stream InputStream { get; } = new MemoryStream(Encoding.UTF8.GetBytes("kropp"));
    }

    public class Svar : HttpResponseBase
    {
        public override NameValueCollection Headers { get; } = new NameValueCollection();
        /// <summary>
        /// Appended headers land in the collection so the test can read back what the helper added.
        /// </summary>
        public override void AppendHeader(string name, string value) => Headers.Add(name, value);
        public override Stream Filter { get; set; } = new MemoryStream();
    }

    public class HelpersTests
    {
        [Fact]
        public void FilobjektWritesDefaultFileThenReadsBackWhatWasSaved()
        {
            // Removing the folder first makes LäsIn start with no file, so it must create one from
            // the defaults.
            var mapp = FilobjektHelpers<Filobjekttest>.KomplettFysiskSökvägMedAvslutandeBackslash;
            if (Directory.Exists(mapp))
                Directory.Delete(mapp, true);

            Assert.Equal("Standard", FilobjektHelpers<Filobjekttest>.LäsIn().Namn);
            Assert.True(File.Exists(FilobjektHelpers<Filobjekttest>.FilnamnMedKomplettFysiskSökväg));

            FilobjektHelpers<Filobjekttest>.Spara(new Filobjekttest { Namn = "Sparat" });
            Assert.Equal("Sparat", FilobjektHelpers<Filobjekttest>.LäsIn().Namn);
            // After Spara, LäsInCacheat gives the saved value as well.
            Assert.Equal("Sparat", FilobjektHelpers<Filobjekttest>.LäsInCacheat().Namn);
        }

        [Fact]
        public void RequestContentObjectToJsonNamesEachArgumentAndItsType()
        {
            var context = new HttpActionContext();
            context.ActionArguments["id"] = "A:1";
            // A null argument has no type to name, so the text shows <null> instead.
            context.ActionArguments["item"] = null;

            var text = context.RequestContentObjectToJson();

            Assert.Contains("Parametern 'id' av typen 'String':", text);
            Assert.Contains("\"A:1\"", text);
            Assert.Contains("Parametern 'item' av typen '<null>':", text);
        }

        [Fact]
        public void StrictHtmlCheckAcceptsGoodAndRejectsBrokenHtml()
        {
            Assert.True("<p>Hej <b>där</b></p>".ÄrGodkändHtml(out string fel));
            // Success leaves the error text empty rather than null, and a null string is refused.
            Assert.Equal("", fel);
            Assert.False("<p>Hej <b>där</p></div>".ÄrGodkändHtml(out fel));
            Assert.NotEqual("", fel);
            Assert.False(((string)null).ÄrGodkändHtml(out fel));
        }
    
        [Fact]
        public void ObjectAsHtmlTableEncodesTextAndKeepsOldValuesInLine()
        {
            // The prefixed string is still encoded, while the IHtmlString is written as is inside
            // a p element.
            var html = ClassHelpers.ObjectAsHtmlTable(new Rad { Namn = ClassHelpers.ObjectAsHtmlTable_ValueIsHtmlPrefix + "<b>x</b>", Not = new HtmlString("<i>y</i>") });
            Assert.Contains("&lt;b&gt;x", html);
            Assert.DoesNotContain("<b>x", html);
            Assert.Contains("<p><i>y</i></p>", html);

            // The old object has an object where the new one has null.
            var ändrad = ClassHelpers.ObjectAsHtmlTable(new Rad { Namn = "a", Sist = "ny" }, new Rad { Namn = "a", Under = new Rad(), Sist = "gammal" });
            // The Sist row still shows the old value after the nested object, so that mismatch
            // does not cut the table short.
            Assert.Contains("<p>gammal</p>", ändrad);
            // Lists of three items and of one item still give a closed table.
            var lista = ClassHelpers.ObjectAsHtmlTable(new List<Rad> { new Rad(), new Rad(), new Rad() }, new List<Rad> { new Rad() });
            Assert.EndsWith("</table>", lista);
        }

        [Fact]
        public void SurnameIsEverythingAfterTheFirstWord()
        {
            // Everything after the first word is kept, even when it repeats that word. A leading
            // space makes an empty first word, and a single word gives null.
            Assert.Equal("Anna Berg", "Anna Anna Berg".Efternamn());
            Assert.Equal("Anna Berg", " Anna Berg".Efternamn());
            Assert.Null("Anna".Efternamn());
        }

        [Fact]
        public void RawRequestKeepsTheBodyAndCompressionVariesOnAcceptEncoding()
        {
            var anrop = new Anrop();
            // ToRaw reads the body, yet the stream still gives all of it afterwards.
            Assert.Contains("kropp", anrop.ToRaw());
            Assert.Equal("kropp", new StreamReader(anrop.InputStream).ReadToEnd());

            var svar = new Svar();
            // Accept-Encoding gzip leads to a gzip Content-Encoding and a Vary header on
            // Accept-Encoding.
            RequestHelpers.KomprimeraResponsenOmDetTillåts(anrop, svar);
            Assert.Equal("gzip", svar.Headers["Content-Encoding"]);
            Assert.Equal("Accept-Encoding", svar.Headers["Vary"]);
        }
    }
}
