/*
 * Exercises the REST API end to end through the Server helper: each test sends HTTP requests and
 * checks status codes and JSON or text bodies. A null second argument to Get sends no token, which
 * the ping and 401 tests rely on. The tests cover the open ping and delay routes, OAuth-style
 * login, read endpoints, writes of journal entries, invoices and attachments, and the reader
 * client's limits. The last test instead runs the server executable itself against an empty data
 * folder and checks that it exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ServerTests
    {
        [Fact]
        public void PingAnswersWithoutLogin()
        {
            // Ping answers 200 with a body containing startad even though no client is logged in.
            var svar = Server.Get("Ping", null);
            Assert.Equal(HttpStatusCode.OK, svar.Status);
            Assert.Contains("startad", svar.Body);
        }

        [Fact]
        public void DelayAnswersAfterItsWait()
        {
            // Wall-clock check: Delay/1 must not answer before 3.9 seconds have passed, so a route
            // that returns at once fails here.
            var klocka = Stopwatch.StartNew();
            Assert.Equal(HttpStatusCode.OK, Server.Get("Delay/1", null).Status);
            Assert.True(klocka.Elapsed >= TimeSpan.FromSeconds(3.9));
        }

        [Fact]
        public void LoginGrantsTokensAndRefusesBadRequests()
        {
            // Login fields are given as name/value pairs; good client credentials yield a bearer
            // token whose expires_in is 86400 seconds.
            var ok = Server.Login("grant_type", "client_credentials", "client_id", "test", "client_secret", "test-hemligt");
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            var token = JObject.Parse(ok.Content.ReadAsStringAsync().Result);
            Assert.Equal("bearer", (string)token["token_type"]);
            Assert.Equal(86400, (int)token["expires_in"]);

            // A wrong client secret is a 400 carrying the OAuth error code invalid_client, not a
            // 401.
            var fel = Server.Login("grant_type", "client_credentials", "client_id", "test", "client_secret", "fel");
            Assert.Equal(HttpStatusCode.BadRequest, fel.StatusCode);
            Assert.Equal("invalid_client", (string)JObject.Parse(fel.Content.ReadAsStringAsync().Result)["error"]);

            // The password grant is checked the same way, with a user name and password instead of
            // a client id and secret.
            Assert.Equal(HttpStatusCode.OK, Server.Login("grant_type", "password", "username", "demo-user", "password", "PASSWORD_PLACEHOLDER").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Server.Login("grant_type", "password", "username", "demo-user", "password", "fel").StatusCode);

            // An unsupported grant_type is also a 400, and its body names the unknown grant type.
            var okänd = Server.Login("grant_type", "magic");
            Assert.Equal(HttpStatusCode.BadRequest, okänd.StatusCode);
            Assert.Contains("Unknown grant_type", okänd.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void BasicLoginIsGrantedAndItsSecretKeptOutOfTheLog()
        {
            // The client id and secret travel as a Basic Authorization header holding base64 of
            // id:secret, with only grant_type in the form body.
            var hemligt = Convert.ToBase64String(Encoding.ASCII.GetBytes("test:test-hemligt"));
            var login = new HttpRequestMessage(HttpMethod.Post, Server.Url + "login")
            {
                Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "client_credentials") })
            };
            login.Headers.Authorization = new AuthenticationHeaderValue("Basic", hemligt);
            // A MemoryAppender on the log4net root logger captures events logged in this process
            // during the request; the assertions below only hold if the server logs through this
            // same repository.
            var minne = new MemoryAppender();
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            root.AddAppender(minne);
            try
            {
                using (var http = new HttpClient())
                    Assert.Equal(HttpStatusCode.OK, http.SendAsync(login).Result.StatusCode);
            }
            finally
            {
                // Removed in finally so the appender stops collecting events for later tests, even
                // when the request throws.
                root.RemoveAppender(minne);
            }
            // The request must be logged with its Authorization header mentioned, but no event may
            // contain the encoded credentials.
            Assert.Contains(minne.GetEvents(), e => e.RenderedMessage.Contains("Authorization"));
            Assert.DoesNotContain(minne.GetEvents(), e => e.RenderedMessage.Contains(hemligt));
        }

        [Fact]
        public void ApiRefusesARequestWithoutToken()
        {
            // Without a token the protected API answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Server.Get("Accounts", null).Status);
        }

        [Theory]
        [InlineData("Accounts", "Account/5010", "Lokalhyra", "Account/9999")]
        [InlineData("Companies", "Company/OVRIGT", "Övrigt Handel AB", "Company/INGET")]
        [InlineData("CostUnits", "CostUnit/20", "Försäljning", "CostUnit/99")]
        [InlineData("Currencies", "Currency/EUR", "Euro", "Currency/XYZ")]
        [InlineData("Customers", "Customer/K200", "Bageriet i Byn", "Customer/K999")]
        [InlineData("FiscalYears", "FiscalYear/2025-03-01", "2501", "FiscalYear/2030-01-01")]
        [InlineData("JournalEntries", "JournalEntry/LA:1", "Hyra februari", "JournalEntry/A:99")]
        [InlineData("Projects", "Project/P0", "Mässa 2025", "Project/P9")]
        [InlineData("Suppliers", "Supplier/L20", "Pappershandeln", "Supplier/L99")]
        public void ReadEndpointsGiveListItemAndNotFound(string lista, string post, string text, string saknas)
        {
            // Each data row gives a list route, an existing item with a text it contains, and an
            // id that does not exist; the list must be a JSON array of at least two items and the
            // missing id a 404.
            var svar = Server.Get(lista);
            Assert.Equal(HttpStatusCode.OK, svar.Status);
            Assert.True(JArray.Parse(svar.Body).Count >= 2);
            svar = Server.Get(post);
            Assert.Equal(HttpStatusCode.OK, svar.Status);
            Assert.Contains(text, svar.Body);
            Assert.Equal(HttpStatusCode.NotFound, Server.Get(saknas).Status);
        }

        [Fact]
        public void CompanyFiscalYearAndPaymentInfoOfTheLoggedInClient()
        {
            // Without an id, Company gives the logged-in client's company DEMO and FiscalYear
            // gives year 2601; an explicit id picks year 2501 instead.
            Assert.Equal("DEMO", (string)JObject.Parse(Server.Get("Company").Body)["Id"]);
            Assert.Equal("2601", (string)JObject.Parse(Server.Get("FiscalYear").Body)["Id"]);
            Assert.Equal("2501", (string)JObject.Parse(Server.Get("FiscalYear/2501").Body)["Id"]);
            var info = JObject.Parse(Server.Get("PaymentInfo/1").Body);
            Assert.Equal("LA", (string)info["Journal"]);
            Assert.Equal(10000m, (decimal)info["InvoiceBalance"]);
        }

        /// <summary>
        /// Builds an XML journal entry in the API namespace, journal B: account 6110 gets belopp
        /// and 1930 gets -100, so only belopp 100 balances and 99 leaves the lines one off.
        /// </summary>
        private static StringContent Xml(string datum, decimal belopp) => new StringContent(
            "<JournalEntry xmlns=\"" + Draravo.Namespaces.API + "\"><Journal>B</Journal><Text>Porto</Text><JournalDate>" + datum + "</JournalDate><LedgerEntries>" +
            "<LedgerEntry><Account>6110</Account><Amount>" + belopp + "</Amount></LedgerEntry>" +
            "<LedgerEntry><Account>1930</Account><Amount>-100</Amount></LedgerEntry></LedgerEntries></JournalEntry>", Encoding.UTF8, "application/xml");

        [Fact]
        public void PostedJournalEntryIsStoredAndABadOneRefused()
        {
            // A balanced entry is created with 201 and read back under journal B as B:id.
            var svar = Server.Send(HttpMethod.Post, "JournalEntry", Xml("2026-05-05T00:00:00", 100));
            Assert.Equal(HttpStatusCode.Created, svar.Status);
            var id = (int)JObject.Parse(svar.Body)["Id"];
            Assert.Contains("Porto", Server.Get("JournalEntry/B:" + id).Body);

            // An unbalanced entry is a 400; the March date, which WriteCrudTests refuses with
            // LockConflictException, is a 409.
            Assert.Equal(HttpStatusCode.BadRequest, Server.Send(HttpMethod.Post, "JournalEntry", Xml("2026-05-05T00:00:00", 99)).Status);
            Assert.Equal(HttpStatusCode.Conflict, Server.Send(HttpMethod.Post, "JournalEntry", Xml("2026-03-05T00:00:00", 100)).Status);
        }

        /// <summary>
        /// Builds a JSON invoice for customer kund with one detail line of 2 × 50 on account 3001,
        /// VAT category 1; optional fields are sent as explicit nulls.
        /// </summary>
        private static StringContent Invoice(string kund) => new StringContent(new JObject
        {
            ["Type"] = 0, ["InvoiceDate"] = "2026-05-02", ["DeliveryDate"] = null, ["OrderDate"] = null, ["PaymentDate"] = null,
            ["CreditPeriod"] = 30, ["SupplierReferencePerson"] = "A", ["SupplierOrderReference"] = "1", ["CustomerId"] = kund,
            ["CustomerReferencePerson"] = "B", ["CustomerOrderReference"] = "2",
            ["InvoiceDetails"] = new JArray(new JObject
            {
                ["PartNumber"] = "1", ["PartDescription"] = "Kaffe", ["Quantity"] = 2, ["UnitOfMeasure"] = "st", ["UnitPrice"] = 50,
                ["Discount"] = null, ["ItemSubtotal"] = null, ["VATCategory"] = 1, ["AccountId"] = "3001"
            })
        }.ToString(), Encoding.UTF8, "application/json");

        [Fact]
        public void PostedInvoiceIsSummedAndOneWithAMissingFieldRefused()
        {
            var svar = Server.Send(HttpMethod.Post, "Invoice", Invoice("K100"));
            Assert.Equal(HttpStatusCode.Created, svar.Status);
            var totals = JObject.Parse(svar.Body)["Totals"];
            // 2 × 50 = 100 before VAT, so the expected 125 includes 25 of VAT on category 1.
            Assert.Equal(125m, (decimal)totals["FaktBel"]);

            // Renaming the CustomerId key leaves the invoice without a customer, which must be a
            // 400; an unknown customer K999 is a 400 too.
            var utan = new StringContent(Invoice("K100").ReadAsStringAsync().Result.Replace("\"CustomerId\"", "\"Kund\""), Encoding.UTF8, "application/json");
            Assert.Equal(HttpStatusCode.BadRequest, Server.Send(HttpMethod.Post, "Invoice", utan).Status);
            Assert.Equal(HttpStatusCode.BadRequest, Server.Send(HttpMethod.Post, "Invoice", Invoice("K999")).Status);
        }

        [Fact]
        public void AttachedPdfIsSavedAndOtherContentRefused()
        {
            var pdf = new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4"));
            pdf.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
            // A short body sent as application/pdf is accepted for entry 1:1, and the returned
            // InternalId begins with 1-1-.
            var svar = Server.Send(HttpMethod.Post, "AttachFile/1:1", pdf);
            Assert.Equal(HttpStatusCode.Created, svar.Status);
            Assert.StartsWith("1-1-", (string)JObject.Parse(svar.Body)["InternalId"]);

            // StringContent defaults to text/plain, so the same route must refuse it with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Server.Send(HttpMethod.Post, "AttachFile/1:1", new StringContent("x")).Status);
        }

        [Fact]
        public void ClientWithoutUserRoleMayNotWrite()
        {
            Assert.Equal(HttpStatusCode.OK, Server.Get("Accounts", "reader").Status);
            // The reader client may read Accounts, but its otherwise valid journal entry post is a
            // 403, not a 401.
            Assert.Equal(HttpStatusCode.Forbidden, Server.Send(HttpMethod.Post, "JournalEntry", Xml("2026-05-05T00:00:00", 100), "reader").Status);
        }

        [Fact]
        public void ProgramExitsWhenTheDataFolderHasNoCompanies()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // The test output folder, which holds RestApiServer.exe, is copied to a fresh temp
            // folder so this run has its own settings file.
            var kopia = Path.Combine(Path.GetTempPath(), "draravo-exe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(kopia);
            foreach (var fil in Directory.GetFiles(bin))
                File.Copy(fil, Path.Combine(kopia, Path.GetFileName(fil)));
            // The empty folder tom is the data folder; the settings file written under the copy
            // points DraravoDataFolderPath at it.
            var tom = Directory.CreateDirectory(Path.Combine(kopia, "tom")).FullName;
            var inställningar = Path.Combine(kopia, "usr/share/Draravo REST API Server");
            Directory.CreateDirectory(inställningar);
            File.WriteAllText(Path.Combine(inställningar, "AppSettingsFil.json"), new JObject { ["DraravoDataFolderPath"] = tom }.ToString());

            // The copy is the working directory, and MONO_IOMAP=all lets Mono resolve paths
            // case-insensitively and with either slash.
            var start = new ProcessStartInfo("mono", "RestApiServer.exe") { WorkingDirectory = kopia, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var program = Process.Start(start))
            {
                // Output is read to the end before waiting; the program must exit within 60
                // seconds with code 255, and its output must contain ingen FORETAG.EXD, the
                // collected output serving as the failure message.
                var utdata = program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
                Assert.True(program.WaitForExit(60000));
                Assert.True(255 == program.ExitCode, utdata);
                Assert.Contains("ingen FORETAG.EXD", utdata);
            }
        }
    }
}
