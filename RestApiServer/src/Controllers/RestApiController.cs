/*
 * Serves accounting data over HTTP through a Web API controller, and accepts posted journal
 * entries, invoices and file attachments. Each read action builds a CRUD object from a new table
 * factory and a context resolved from the caller's claims. It then returns either all items or the
 * one matching the URL id, and turns a null result into 404. Write actions first check model
 * state, then require a "role" claim equal to "user", then resolve the context for the date on the
 * posted item so that the matching fiscal year is used. Business-logic exceptions go to
 * TranslateExceptionToHttpResponseException, which always throws, so the `return null` after each
 * call never runs but satisfies the compiler.
 */
using Draravo;
using Draravo.Helpers;

using Microsoft.Owin.Security;

using RestApiServer.Controllers.Filters;
using RestApiServer.Models;
using RestApiServer.Models.FilobjektModels;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using Claim = System.Security.Claims.Claim;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;

namespace RestApiServer.Controllers {

	[Auktorisera]
	public class RestApiController : ApiController {

		/// <summary>
		/// Static, so it is shared by every controller instance and every request; only Delay
		/// increments it.
		/// </summary>
		private static int delayId = 0;

		/// <summary>
		/// Taken from the application-wide AppInfo singleton when the controller is constructed, so
		/// every action logs to the same logger.
		/// </summary>
		private log4net.ILog _log = AppInfo.Instance.Log;

		private RestApiController() {
		}

		[HttpGet]
		[AllowAnonymous]
		public virtual HttpResponseMessage Ping() {
			HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK) {
				Content = new StringContent($@"
<html>
	<head>
		<style>
			* {{
				font-family: Consolas, sans-serif;
				line-height: 1.3;
				word-wrap: break-word;
				color: #555;
				margin: 0;
				padding: 0;
				position: relative;
				box-sizing: border-box;
			}}

			html {{ height: 100%; }}

			body {{
				background-color: #fffefd;
				margin: 1.5em 1.8em;
			}}

			.status {{
				display: inline-block;
				background-color: mediumseagreen;
				padding: .8em 1em .8em 3em;
				font-size: 1.6em;
			}}

			.status p {{
				color: white;	/* Fallback */
				color: rgba(255,255,255,.80);
			}}

			.kugghjul {{
				enable-background:new new -4 -4 40 40;
				position: absolute;
				left: .8em;
				top: 49%;
				width: 1.5em;
				height: 1.5em;
				margin: -.75em 0;
				stroke-linecap: round;
				stroke-linejoin: round;
				stroke-miterlimit: 10;
				fill: none;
				stroke-width: 1.8;
				stroke: rgba(255,255,255,.9);
				animation: snurra360 2s linear infinite;
			}}
			@keyframes snurra360 {{ 0% {{ transform: translateZ(0) rotate(0deg); }} 100% {{ transform: translateZ(0) rotate(359deg); }} }}
		</style>
	</head>
	<body>
		<div class='status'>
			<svg class='kugghjul' version='1.1' xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' xml:space='preserve' viewBox='-4 -4 40 40'>
				<g id='Kugghjul-01'>
					<path d='M32,17.969v-4l-4.781-1.992c-0.133-0.375-0.273-0.738-0.445-1.094l1.93-4.805L25.875,3.25
					l-4.762,1.961c-0.363-0.176-0.734-0.324-1.117-0.461L17.969,0h-4l-1.977,4.734c-0.398,0.141-0.781,0.289-1.16,0.469l-4.754-1.91
					L3.25,6.121l1.938,4.711C5,11.219,4.848,11.613,4.703,12.02L0,14.031v4l4.707,1.961c0.145,0.406,0.301,0.801,0.488,1.188
					l-1.902,4.742l2.828,2.828l4.723-1.945c0.379,0.18,0.766,0.324,1.164,0.461L14.031,32h4l1.98-4.758
					c0.379-0.141,0.754-0.289,1.113-0.461l4.797,1.922l2.828-2.828l-1.969-4.773c0.168-0.359,0.305-0.723,0.438-1.094L32,17.969z
					M15.969,22c-3.312,0-6-2.688-6-6s2.688-6,6-6s6,2.688,6,6S19.281,22,15.969,22z'></path>
				</g>
			</svg>
			<p>Draravo REST API Server är startad  :)</p>
		</div>
		<p>
			<br>Mapp med data: {AppSettingsFil.Instance.DraravoDataFolderPathExpanded}
			<br>URL-prefix: {AppSettingsFil.Instance.UrlPrefix}
			<br>
			<br><span style='color:{(AppSettingsFil.Instance.UrlPrefix.StartsWithCaseInsensitive("https") ? "mediumseagreen;'>Kommunikationen är krypterad." : "#C00;'>Kommunikationen är okrypterad!")}</span>
		</p>
	</body>
</html>
					", System.Text.Encoding.UTF8, "text/html")
			};

			return response;
		}

		// För kodtestningsändamål
		
		[HttpGet]
		[AllowAnonymous]
		virtual public HttpResponseMessage Delay(string id) {
			// Waits synchronously for 4000 ms on the request thread, logging start and end with
			// the caller's id so overlapping calls can be told apart in the log.
			delayId++;
			_log.Info($"Delay {id} started");
			Task.Delay(4000).Wait();
			_log.Info($"Delay {id} ended");
			return Request.CreateResponse(HttpStatusCode.OK);
		}
		
		/// <summary>
		/// Every collection read follows this pattern: a fresh CRUD per request, a context for
		/// today from the company claim, RetrieveAll serialized by content negotiation with 200,
		/// and business-logic errors mapped to HTTP status codes.
		/// </summary>
		[HttpGet]
		virtual public HttpResponseMessage Accounts() {
			var crud = new EvveVia.AccountCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var accounts = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, accounts);
			}
			catch (EvveVia.BusinessLogicException e) {
				// Throws in every case, so the following return is unreachable and exists only so
				// every code path returns a value.
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		/// <summary>
		/// Single-item reads check the id before resolving a context, so a missing id yields 400
		/// without touching claims or the context cache.
		/// </summary>
		[HttpGet]
		virtual public HttpResponseMessage Account(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.AccountCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var account = crud.RetrieveItem(id);
				if (account == null) {
					// HttpResponseException is not a BusinessLogicException, so this 404 passes
					// straight through the catch below.
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, account);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		/// <summary>
		/// Unlike the other reads, the context is built with no company and no date, so this action
		/// does not need the company claim.
		/// </summary>
		[HttpGet]
		virtual public HttpResponseMessage Companies() {
			var crud = new EvveVia.CompaniesCRUD(new FendafenDatabase.TableFactory(), GetContext());
			try {
				var companies = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, companies);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Company(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.CompaniesCRUD(new FendafenDatabase.TableFactory(), GetContext());
			try {
				var company = crud.RetrieveItem(id);
				if (company == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, company);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		/// <summary>
		/// Reads the company straight from the caller's context rather than through a CRUD object;
		/// a null company becomes 404.
		/// </summary>
		[HttpGet]
		virtual public HttpResponseMessage Company() {
			var context = GetContextFromAccessToken();
			try {
				var company = context.Company;
				if (company == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, company);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage CostUnits() {
			var crud = new EvveVia.CostUnitCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var costUnits = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, costUnits);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage CostUnit(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.CostUnitCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var costUnit = crud.RetrieveItem(id);
				if (costUnit == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, costUnit);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Currencies() {
			var crud = new EvveVia.CurrenciesCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var currencies = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, currencies);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Currency(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.CurrenciesCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var currency = crud.RetrieveItem(id);
				if (currency == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, currency);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Customers() {
			var crud = new EvveVia.CustomersCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var customers = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, customers);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Customer(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.CustomersCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var customer = crud.RetrieveItem(id);
				if (customer == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, customer);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage FiscalYears() {
			var crud = new EvveVia.FiscalYearsCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var fiscalYears = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, fiscalYears);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		/// <summary>
		/// The context is resolved for today, and the id is then interpreted inside it.
		/// </summary>
		[HttpGet]
		virtual public HttpResponseMessage FiscalYear(string id) {
			GiveErrorIfIdIsNull(id);

			var context = GetContextFromAccessToken();

			try {
				Draravo.FiscalYear fiscalYear;
				// Text that parses as a date under the invariant culture, such as ISO
				// year-month-day, selects the fiscal year containing that date; any other text is
				// treated as a fiscal-year id.
				if (DateTime.TryParse(id, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date)) {
					fiscalYear = context.FindFiscalYearFromDate(date);
				}
				else {
					fiscalYear = context.FindFiscalYearFromId(id);
				}

				if (fiscalYear == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, fiscalYear);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage FiscalYear() {
			var context = GetContextFromAccessToken();
			try {
				// Returns the primary fiscal year of today's context, or 404 when it is null.
				var fiscalYear = context.PrimaryFiscalYear;
				if (fiscalYear == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, fiscalYear);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage JournalEntries() {
			// Journal-entry CRUD also receives the controller's logger.
			var crud = new EvveVia.JournalEntryCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken(), _log);
			try {
				var journalEntries = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, journalEntries);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage JournalEntry(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.JournalEntryCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken(), _log);
			try {
				var journalEntry = crud.RetrieveItem(id);
				if (journalEntry == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, journalEntry);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpPost]
		virtual public HttpResponseMessage JournalEntry() {
			// Manually deserializing the posted object
			string xmlString = Request.Content.ReadAsStringAsync().Result;
			// Logs the full raw body at Info level before parsing it.
			_log.Info("Controller: Request Body Content:\n" + xmlString);

			// The body is always parsed as XML into Draravo.JournalEntry, whatever content type
			// the client sent. A body XmlSerializer cannot read raises InvalidOperationException,
			// which is outside the BusinessLogicException handling here.
			var serializer = new XmlSerializer( typeof(Draravo.JournalEntry) );
			Draravo.JournalEntry item;
			using (TextReader tr = new StringReader(xmlString)) {
				item = (Draravo.JournalEntry)serializer.Deserialize(tr);
			}

			// Do model validation
			CheckThatModelIsValid();

			// Check authorization
			CheckThatUserIsAllowedToWrite();

			// The journal date picks the fiscal year for the context, so without it no context can
			// be chosen and the request is rejected with 400.
			if ( ! item.JournalDate.HasValue) {
				var errorResponse = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Eftersom verifikationen saknar verifikatdatum (JournalDate) kan räkenskapsår inte väljas.");
				throw new HttpResponseException(errorResponse);
			}

			EvveVia.JournalEntryCRUD crud;
			try {
				// Get the company specified in the header claims
				crud = new EvveVia.JournalEntryCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken(item.JournalDate), _log);
			}
			catch (EvveVia.ItemNotFoundException) {
				// Caught before translation so that a date outside every fiscal year gives 400
				// with this message rather than the 404 the generic mapping would produce.
				var errorResponse = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Det finns inget räkenskapsår som omfattar angivet verifikatdatum.");
				throw new HttpResponseException(errorResponse);
			}

			try {
				// Create journal entry
				var response = crud.Create(item);
				// The created entry is logged as "journal:id" and returned with 201.
				_log.Info($"   Created journal entry '{response.Journal}:{response.Id}'.");
				return Request.CreateResponse(HttpStatusCode.Created, response);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage PaymentInfo(string id) {
			GiveErrorIfIdIsNull(id);
			// Uses the same token-based context and logger as the journal-entry actions; a null
			// result becomes 404.
			var crud = new EvveVia.PaymentInfoCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken(), _log);
			try {
				var paymentInfo = crud.RetrieveItem(id);
				if (paymentInfo == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, paymentInfo);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpPost]
		virtual public HttpResponseMessage Invoice([FromBody] Draravo.Invoice item) {
			// Runs before the null check; interpolating a null item just yields an empty string.
			_log.Info($"Controller: Request to Invoice {item}");

			// Do model validation
			CheckThatModelIsValid();

			// Check authorization
			CheckThatUserIsAllowedToWrite();

			// Checked after model validation and the write check, so a client without write access
			// gets 403 even when the body is missing.
			if (item == null) {
				var errorResponse = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Anropet saknar faktura.");
				throw new HttpResponseException(errorResponse);
			}

			if ( ! item.InvoiceDate.HasValue) {
				// Eftersom det är meningslöst att fakturera på ett datum som inte ligger i ett räkenskapsår
				// måste vi ha ett datum här för att kunna välja räkenskapsår.

				item.InvoiceDate = DateTime.Today;
			}

			EvveVia.InvoiceCRUD crud;
			try {
				// Get the company specified in the header claims
				crud = new EvveVia.InvoiceCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken(item.InvoiceDate), _log);
			}
			catch (EvveVia.ItemNotFoundException) {
				var errorResponse = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Det finns inget räkenskapsår som omfattar angivetfakturadatum.");
				throw new HttpResponseException(errorResponse);
			}
			try {
				// Create invoice
				var response = crud.Create(item);
				// Logged as "journal:id" of the created entry and returned with 201.
				_log.Info($"   Created invoice entry '{response.Journal}:{response.Id}'.");
				return Request.CreateResponse(HttpStatusCode.Created, response);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Projects() {
			// Same read pattern as Accounts, for projects.
			var crud = new EvveVia.ProjectsCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var projects = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, projects);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Project(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.ProjectsCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var project = crud.RetrieveItem(id);
				if (project == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, project);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Suppliers() {
			// Same read pattern as Accounts, for suppliers.
			var crud = new EvveVia.SuppliersCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var suppliers = crud.RetrieveAll();
				return Request.CreateResponse(HttpStatusCode.OK, suppliers);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpGet]
		virtual public HttpResponseMessage Supplier(string id) {
			GiveErrorIfIdIsNull(id);
			var crud = new EvveVia.SuppliersCRUD(new FendafenDatabase.TableFactory(), GetContextFromAccessToken());
			try {
				var supplier = crud.RetrieveItem(id);
				if (supplier == null) {
					throw new HttpResponseException(HttpStatusCode.NotFound);
				}
				return Request.CreateResponse(HttpStatusCode.OK, supplier);
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}
		}

		[HttpPost]
		async public Task<HttpResponseMessage> AttachFile(string id) {
			_log.Info( $"Controller: Request to AttachFile {id}" );
			GiveErrorIfIdIsNull(id);

			// Hämta fildata från anropets innehåll
			Stream fileData = await Request.Content.ReadAsStreamAsync();

			// Hämta innehållstyp som satts på innehållet
			MediaTypeHeaderValue contentTypeHeader = Request.Content.Headers.ContentType;
			// MediaType excludes parameters, so "application/pdf; charset=x" becomes
			// "application/pdf"; a request without a Content-Type header counts as octet-stream.
			string contentType = contentTypeHeader?.MediaType ?? "application/octet-stream";

			// Only the two types pass; for example "text/plain" or "image/png" gets 400 before any
			// context is resolved.
			if (contentType != "application/pdf" && contentType != "application/octet-stream") {
				var response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Uppdaddad fil måste vara 'application/pdf' eller 'application/octet-stream'.");
				throw new HttpResponseException(response);
			}

			_log.Debug( $"   File upload. Content type is '{contentType}'." );

			var context = GetContextFromAccessToken();
			// The id from the URL and the stream are handed to the journal-entry CRUD, which
			// stores the file and returns its internal id.
			var crud = new EvveVia.JournalEntryCRUD(new FendafenDatabase.TableFactory(), context, _log);

			string internalId;
			try {
				// Verifikatbilder spar vi alltid som pdf, vad klienten än säger
				contentType = "application/pdf";

				internalId = crud.AddAttachedFile(id, contentType, fileData);
				_log.Info($"   File saved as '{internalId}' (med content type '{contentType}').");
			}
			catch (EvveVia.BusinessLogicException e) {
				TranslateExceptionToHttpResponseException(e);
				return null;
			}

			// Build response matching service reference to result
			var attachFileResponse = new Draravo.AttachFileResponse() { InternalId = internalId };
			// Only the internal id is sent back, wrapped in AttachFileResponse with 201.
			return Request.CreateResponse(HttpStatusCode.Created, attachFileResponse);
		}

		/// <summary>
		/// Collects every error message from all model-state entries, separated by newlines, after
		/// a fixed prefix. For example, errors "A" on one key and "B" on another give "... A\nB".
		/// An error carrying only an exception contributes an empty ErrorMessage.
		/// </summary>
		private void CheckThatModelIsValid() {
			if ( ! ActionContext.ModelState.IsValid) {
				string message = "";
				foreach (var m in ActionContext.ModelState) {
					if (m.Value.Errors.Count > 0) {
						foreach (var err in m.Value.Errors) {
							if ( ! string.IsNullOrEmpty(message)) {
								message += "\n";
							}
							message += err.ErrorMessage;
						}
					}
				}
				var response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, $"Anropet innehåller felaktiga data. {message}");
				throw new HttpResponseException(response);
			}
		}

		private void CheckThatUserIsAllowedToWrite() {
			// Casting assumes the identity is a ClaimsIdentity. SingleOrDefault throws if more
			// than one "role" claim exists, and returns null when there is none.
			IEnumerable<Claim> claims = ((ClaimsIdentity)User.Identity).Claims;
			var claim = claims.SingleOrDefault(c => c.Type == "role");

			if (claim == null) {
				var response = Request.CreateErrorResponse(HttpStatusCode.Forbidden, "Den inloggade klienten saknar information om behörighet.");
				throw new HttpResponseException(response);
			}

			string role = claim.Value;
			// Only the exact, case-sensitive value "user" may write; any other role, or a missing
			// role claim, gets 403.
			if (role != "user") {
				var response = Request.CreateErrorResponse(HttpStatusCode.Forbidden, "Den inloggade klienten saknar skrivbehörighet.");
				throw new HttpResponseException(response);
			}
		}

		/// <summary>
		/// Without a date, today is used, so reads run against the fiscal year covering today while
		/// writes pass the item's own date.
		/// </summary>
		protected Draravo.IDraravoContext GetContextFromAccessToken(DateTime? date = null) {
			if (date == null) {
				date = DateTime.Today;
			}
			IEnumerable<Claim> claims = ((ClaimsIdentity)User.Identity).Claims;
			// The company comes only from the "draravo-company" claim; a missing claim gives 400,
			// and duplicate claims make SingleOrDefault throw.
			var claim = claims.SingleOrDefault(c => c.Type == "draravo-company");

			if (claim == null) {
				var response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Den inloggade klienten saknar information om företag.");
				throw new HttpResponseException(response);
			}

			string companyId = claim.Value;
			_log.Info( $"   Using context for company '{companyId}'." );
			// date.Value is safe here because a null date was replaced with today above.
			return GetContext(companyId, date.Value);
		}

		private Draravo.IDraravoContext GetContext(string company = null, DateTime? date = null) {
			// Contexts come from the shared ContextCache, looked up by the expanded data folder,
			// the company and the date, so each call may return a context shared with other
			// requests.
			return ContextCache.Instance.GetContext(AppSettingsFil.Instance.DraravoDataFolderPathExpanded, company, date);
		}

		/// <summary>
		/// Throws a 400 HttpResponseException for a null id, ending the action before any context
		/// is resolved.
		/// </summary>
		public void GiveErrorIfIdIsNull(string id) {
			if (id == null) {
				var response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Anropets url måste ange id för den resurs som ska hämtas.");
				throw new HttpResponseException(response);
			}
		}

		/// <summary>
		/// The reverse of GiveErrorIfIdIsNull: throws 400 whenever an id is present.
		/// </summary>
		public void GiveErrorIfIdIsNotNull(string id) {
			if (id != null) {
				var response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Anropet avser en kollektion och får då inte innehålla något id.");
				throw new HttpResponseException(response);
			}
		}

		/// <summary>
		/// Type checks run in order and the first match wins: lock conflict gives 409, not found
		/// gives 404, closed year gives 403, and related-data, already-exists, validation and any
		/// other business error give 400. The exception message is returned to the client, and the
		/// method never returns normally.
		/// </summary>
		protected void TranslateExceptionToHttpResponseException(EvveVia.BusinessLogicException e) {
			HttpStatusCode status;
			if (e is EvveVia.LockConflictException) {
				status = HttpStatusCode.Conflict;
			}
			else if (e is EvveVia.ItemNotFoundException) {
				status = HttpStatusCode.NotFound;
			}
			else if (e is EvveVia.RelatedDataException) {
				status = HttpStatusCode.BadRequest;
			}
			else if (e is EvveVia.YearClosedException) {
				status = HttpStatusCode.Forbidden;
			}
			else if (e is EvveVia.ItemAlreadyExistsException) { 
				status = HttpStatusCode.BadRequest;
			}
			else if (e is EvveVia.ValidationException) {
				status = HttpStatusCode.BadRequest;
			}
			else { 
				status = HttpStatusCode.BadRequest;
			}

			var response = Request.CreateErrorResponse(status, e.Message);
			throw new HttpResponseException(response);
		}

		/// <summary>
		/// Only forwards to the base class; the controller holds no resources of its own to
		/// release.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}
	}
}
