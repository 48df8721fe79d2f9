using System.Collections.Generic;
using System.IO;
using System.Web.Http.Controllers;
using Draravo.Helpers;
using Draravo.Helpers.Models;
using Xunit;

namespace Tests
{
    public class Filobjekttest : IFilobjekt
    {
        public string Namn = "Standard";
        public string FilensFysiskaSökväg { get; set; } = "Filobjekttest";
    }

    public class HelpersTests
    {
        [Fact]
        public void FilobjektWritesDefaultFileThenReadsBackWhatWasSaved()
        {
            var mapp = FilobjektHelpers<Filobjekttest>.KomplettFysiskSökvägMedAvlutandeBackslash;
            if (Directory.Exists(mapp))
                Directory.Delete(mapp, true);

            Assert.Equal("Standard", FilobjektHelpers<Filobjekttest>.LäsIn().Namn);
            Assert.True(File.Exists(FilobjektHelpers<Filobjekttest>.FilnamnMedKomplettFysiskSökväg));

            FilobjektHelpers<Filobjekttest>.Spara(new Filobjekttest { Namn = "Sparat" });
            Assert.Equal("Sparat", FilobjektHelpers<Filobjekttest>.LäsIn().Namn);
            Assert.Equal("Sparat", FilobjektHelpers<Filobjekttest>.LäsInCacheat().Namn);
        }

        [Fact]
        public void RequestContentObjectToJsonNamesEachArgumentAndItsType()
        {
            var context = new HttpActionContext();
            context.ActionArguments["id"] = "A:1";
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
            Assert.Equal("", fel);
            Assert.False("<p>Hej <b>där</p></div>".ÄrGodkändHtml(out fel));
            Assert.NotEqual("", fel);
            Assert.False(((string)null).ÄrGodkändHtml(out fel));
        }
    }
}
