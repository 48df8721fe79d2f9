/*
 * Reads each register through its CRUD class on the demo company in fiscal year 2601. It checks
 * sort order, single items and refusal of missing ids. It then checks journal entries with their
 * lines, locks and supplier invoice, and payment info for a supplier invoice.
 */
using System;
using System.IO;
using System.Linq;
using Draravo;
using EvveVia;
using FendafenDatabase;
using Xunit;

namespace Tests
{
    public class ReadCrudTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own context and
        /// factory.
        /// </summary>
        private readonly DraravoContext _context = Testdata.Demo(new DateTime(2026, 5, 1));
        private readonly TableFactory _factory = new TableFactory();

        [Fact]
        public void RegistersListSortedAndGiveOneItemOrRefuseAMissingOne()
        {
            // A context with no company selected still lists all companies, sorted by id.
            Assert.Equal(new[] { "DEMO", "OVRIGT" }, new CompaniesCRUD(_factory, new DraravoContext(_context.DataDirectory)).RetrieveAll().Select(c => c.Id));
            Assert.Equal("19800101-1234", new CompaniesCRUD(_factory, _context).RetrieveItem("OVRIGT").OrganizationId);

            Assert.Equal(new[] { "10", "20" }, new CostUnitCRUD(_factory, _context).RetrieveAll().Select(c => c.Id));
            Assert.Equal("Administration", new CostUnitCRUD(_factory, _context).RetrieveItem("10").Name);

            Assert.Equal(new[] { "EUR", "SEK", "USD" }, new CurrenciesCRUD(_factory, _context).RetrieveAll().Select(c => c.Id));
            Assert.Equal(11.25m, new CurrenciesCRUD(_factory, _context).RetrieveItem("EUR").ExchangeRate);

            var kund = new CustomersCRUD(_factory, _context).RetrieveItem("K100");
            // The customer's postcode and identity number come out in their printed forms, with
            // the inner space and the hyphen.
            Assert.Equal("111 22", kund.ZipCode);
            Assert.Equal("556123-4567", kund.OrganizationId);
            Assert.Equal(2, new CustomersCRUD(_factory, _context).RetrieveAll().Count);

            Assert.Equal(new[] { "P0", "P1" }, new ProjectsCRUD(_factory, _context).RetrieveAll().Select(p => p.Id));
            // P0 is listed but inactive, so RetrieveAll does not filter out inactive projects.
            Assert.False(new ProjectsCRUD(_factory, _context).RetrieveItem("P0").Active);

            var lev = new SuppliersCRUD(_factory, _context).RetrieveItem("L10");
            Assert.Equal("2440", lev.LiabilityAccount);
            Assert.Equal("Göteborg", lev.City);
            Assert.Equal(2, new SuppliersCRUD(_factory, _context).RetrieveAll().Count);

            Assert.Equal(new[] { "2501", "2601" }, new FiscalYearsCRUD(_factory, _context).RetrieveAll().Select(f => f.Id));

            var fel = Assert.Throws<ItemNotFoundException>(() => new CustomersCRUD(_factory, _context).RetrieveItem("K999"));
            Assert.Contains("K999", fel.Message);
            Assert.Throws<ItemNotFoundException>(() => new CompaniesCRUD(_factory, _context).RetrieveItem("INGET"));

            var artiklar = new StringWriter();
            // With DataContractSerializer, the Id of a StockItem is written as element text.
            using (var xml = System.Xml.XmlWriter.Create(artiklar))
                new System.Runtime.Serialization.DataContractSerializer(typeof(StockItems)).WriteObject(xml, new StockItems { new StockItem { Id = "A1", Name = "Bröd" } });
            Assert.Contains(">A1<", artiklar.ToString());
        }

        [Fact]
        public void JournalEntriesCarryTheirLinesSupplierInvoiceAndLockState()
        {
            var crud = new JournalEntryCRUD(_factory, _context, null);
            var all = crud.RetrieveAll();
            // RetrieveAll ids pair a numeric journal with the entry number. RetrieveItem below
            // also takes a series letter such as A or LA, and 1:2 shows that a numeric journal
            // works too.
            Assert.Equal(new[] { "1:1", "1:2", "5101:1" }, all.Select(j => j.Journal + ":" + j.Id));

            var första = crud.RetrieveItem("A:1");
            Assert.Equal(new[] { 1, 2, 3 }, första.LedgerEntries.Select(l => l.LineId));
            // The three lines balance: 1250 less 1000 less 250 is zero.
            Assert.Equal(new[] { 1250m, -1000m, -250m }, första.LedgerEntries.Select(l => l.Amount.Value));
            Assert.Equal("P1", första.LedgerEntries[1].Project);
            Assert.Null(första.Supplier);
            Assert.False(första.Locked);

            var mars = crud.RetrieveItem("1:2");
            // Entry 1:2 is dated in March, the month locked by ABC, so it carries that lock and
            // its holder.
            Assert.True(mars.Locked);
            Assert.Equal("ABC", mars.LockedBy);
            Assert.Equal(new DateTime(2026, 3, 12), mars.LedgerEntries[2].LedgerDate);

            var hyra = crud.RetrieveItem("LA:1");
            Assert.Equal("L10", hyra.Supplier);
            Assert.Equal("F2026-02", hyra.InvoiceNumber);
            Assert.Equal(10000m, hyra.InvoiceTotal);
            Assert.Equal("SEK", hyra.Currency);

            Assert.Throws<ItemNotFoundException>(() => crud.RetrieveItem("A:99"));
            // An unknown series letter is refused just like an unknown entry number.
            Assert.Throws<ItemNotFoundException>(() => crud.RetrieveItem("ÅÄ:1"));
        }

        [Fact]
        public void PaymentInfoForTheSupplierInvoiceInSeriesLAOnly()
        {
            var crud = new PaymentInfoCRUD(_factory, _context, null);
            // Id 1 gives the invoice in series LA. Its balance equals the 10000 invoice total, so
            // nothing is paid yet.
            var info = crud.RetrieveItem("1");
            Assert.Equal("LA", info.Journal);
            Assert.Equal(10000m, info.InvoiceBalance);
            Assert.False(info.PayedInFull);
            Assert.Throws<ItemNotFoundException>(() => crud.RetrieveItem("7"));

            // A supplier invoice row numbered 2 is written into the primary year's database, while
            // the journal list above holds a single entry for 5101.
            using (var levfakt = _factory.CreateInstance<LEVFAKT>(_context.PrimaryFiscalYear.DatabasePath))
            {
                levfakt.SetNewCurrentRecord();
                levfakt.Current.Rekar = 2601;
                levfakt.Current.Serie = 1;
                levfakt.Current.Anknr = 2;
                levfakt.NyPostFelkoll();
            }
            // That row gives a BusinessLogicException naming 5101, not an ItemNotFoundException.
            var fel = Assert.Throws<BusinessLogicException>(() => crud.RetrieveItem("2"));
            Assert.Contains("5101", fel.Message);
        }
    }
}
