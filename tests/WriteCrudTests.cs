/*
 * Tests the write side of the data layer directly, without HTTP: journal entries, attachments and
 * customer invoices are created through the CRUD classes on a fresh copy of the sample data from
 * Testdata. Results are read back through the same classes or by opening the stored tables with
 * LazyLoadedTable. Each test builds its own context, so expected ids such as A:3 or invoice 1 hold
 * only for untouched sample data. Refusal tests check which exception type each bad input raises,
 * and that nothing refused gets stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Draravo;
using EvveVia;
using FendafenDatabase;
using FendafenInterface;
using Xunit;

namespace Tests
{
    public class WriteCrudTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own TableFactory, shared by
        /// all CRUD objects in that test.
        /// </summary>
        private readonly TableFactory _factory = new TableFactory();

        /// <summary>
        /// Builds an entry in journal A with text Test from (konto, belopp) pairs; callers pass
        /// amounts that sum to zero unless they test the balance rule.
        /// </summary>
        private static JournalEntry Entry(string datum, params (string konto, decimal belopp)[] rader)
        {
            var entry = new JournalEntry { Journal = "A", Text = "Test", JournalDate = DateTime.Parse(datum) };
            entry.LedgerEntries.AddRange(rader.Select(r => new LedgerEntry { Account = r.konto, Amount = r.belopp }));
            return entry;
        }

        [Fact]
        public void JournalEntryIsCreatedAndReadBackWithLinesAndSupplierInvoice()
        {
            var context = Testdata.Demo(new DateTime(2026, 5, 1));
            var crud = new JournalEntryCRUD(_factory, context, null);
            var entry = Entry("2026-05-05", ("5010", 800), ("2440", -800));
            // A cost unit on the first line plus an empty line that must not survive: reading back
            // gives only 5010 and 2440.
            entry.LedgerEntries[0].CostUnit = "10";
            entry.LedgerEntries.Add(new LedgerEntry());
            entry.Supplier = "L10";
            entry.InvoiceNumber = "F-77";
            entry.InvoiceTotal = 800;

            // Dated 2026-05-05, the entry lands in fiscal year 2601 and gets id 3 in journal A.
            var svar = crud.Create(entry);
            Assert.Equal(2601, svar.FiscalYear);
            Assert.Equal(3, svar.Id);

            var läst = crud.RetrieveItem("A:3");
            Assert.Equal(new[] { "5010", "2440" }, läst.LedgerEntries.Select(l => l.Account));
            Assert.Equal("10", läst.LedgerEntries[0].CostUnit);
            // Total reads back as 800 for the 800/-800 pair, and the supplier invoice number is
            // kept.
            Assert.Equal(800m, läst.Total);
            Assert.Equal("F-77", läst.InvoiceNumber);

            // A second entry in journal LA gets id 2 there while A is already at 3, so numbering
            // is per journal.
            var andra = Entry("2026-05-06", ("6110", 100), ("1930", -100));
            andra.Journal = "LA";
            andra.Supplier = "L20";
            andra.InvoiceTotal = 100;
            Assert.Equal(2, crud.Create(andra).Id);
            // Payment info for 2 then shows the invoice total 100 as its balance and the entry
            // date as its latest transaction date.
            var info = new PaymentInfoCRUD(_factory, context, null).RetrieveItem("2");
            Assert.Equal(100m, info.InvoiceBalance);
            Assert.Equal(new DateTime(2026, 5, 6), info.LatestTransactionDate);
        }

        [Fact]
        public void JournalEntryRefusals()
        {
            var crud = new JournalEntryCRUD(_factory, Testdata.Demo(new DateTime(2026, 5, 1)), null);
            // Account 12X, a 2027 date and lines of 2 against -1 all fail validation.
            Assert.Throws<EvveVia.ValidationException>(() => crud.Create(Entry("2026-05-05", ("12X", 1), ("1930", -1))));
            Assert.Throws<EvveVia.ValidationException>(() => crud.Create(Entry("2027-01-05", ("6110", 1), ("1930", -1))));
            Assert.Throws<EvveVia.ValidationException>(() => crud.Create(Entry("2026-05-05", ("6110", 2), ("1930", -1))));
            // A March 2026 date is refused as locked; unknown account 6999, cost unit 99, project
            // P9 and supplier L99 are refused as missing related data.
            Assert.Throws<LockConflictException>(() => crud.Create(Entry("2026-03-05", ("6110", 1), ("1930", -1))));
            Assert.Throws<RelatedDataException>(() => crud.Create(Entry("2026-05-05", ("6999", 1), ("1930", -1))));
            var kst = Entry("2026-05-05", ("6110", 1), ("1930", -1));
            kst.LedgerEntries[0].CostUnit = "99";
            Assert.Throws<RelatedDataException>(() => crud.Create(kst));
            var projekt = Entry("2026-05-05", ("6110", 1), ("1930", -1));
            projekt.LedgerEntries[0].Project = "P9";
            Assert.Throws<RelatedDataException>(() => crud.Create(projekt));
            var lev = Entry("2026-05-05", ("6110", 1), ("1930", -1));
            lev.Supplier = "L99";
            Assert.Throws<RelatedDataException>(() => crud.Create(lev));
            var upptaget = Entry("2026-05-05", ("6110", 1), ("1930", -1));
            // Id 2 already exists in journal A, so an explicit Id 2 is a duplicate.
            upptaget.Id = 2;
            Assert.Throws<ItemAlreadyExistsException>(() => crud.Create(upptaget));

            // A context dated 2025-05-01 selects a closed year, where creating an entry is
            // refused.
            var stängt = new JournalEntryCRUD(_factory, Testdata.Demo(new DateTime(2025, 5, 1)), null);
            Assert.Throws<YearClosedException>(() => stängt.Create(Entry("2025-05-05", ("6110", 1), ("1930", -1))));
            // Three entries remain, so none of the refused creates was stored.
            Assert.Equal(3, crud.RetrieveAll().Count);
        }

        [Fact]
        public void SecondOpenYearStoresTheInternalAccountNumber()
        {
            var data = Testdata.Kopia();
            var demo = Path.Combine(data, "DEMO");
            Directory.Move(Path.Combine(demo, "2601"), Path.Combine(demo, "2501"));
            // 2501 open, so 2601 is the second open year.
            File.WriteAllText(Path.Combine(demo, "REKAR.EXD"), File.ReadAllText(Path.Combine(demo, "REKAR.EXD")).Replace("Manually_closed", "Unclosed"));
            // In the moved folder account 3001 gets 3010 as its Kontonr2, and the table is
            // rewritten as JSON for the new context to load.
            var db = Path.Combine(demo, "2501");
            var konton = new LazyLoadedTable<KONTO>(db).ToList();
            konton.Single(k => k.Kontonr1 == "3001").Kontonr2 = "3010";
            File.WriteAllText(Path.Combine(db, "KONTO.EXD"), Newtonsoft.Json.JsonConvert.SerializeObject(konton));

            var context = new DraravoContext(data);
            context.SelectCompany("DEMO");
            context.SelectFiscalYear(new DateTime(2026, 5, 1));
            // 3010 now translates to internal 3001, while 3001 is not a presentation number and
            // gives null.
            Assert.True(context.PrimaryFiscalYear.IsSecondOpen);
            Assert.Equal("3001", context.TranslatePresentationAccountToInternal("3010"));
            Assert.Null(context.TranslatePresentationAccountToInternal("3001"));

            var crud = new JournalEntryCRUD(_factory, context, null);
            // Posted with 3010, the line is stored in KONTER as 3001 under the new entry's number,
            // yet reads back as 3010.
            var id = crud.Create(Entry("2026-05-05", ("1930", 10), ("3010", -10))).Id;
            Assert.Contains(new LazyLoadedTable<KONTER>(db), k => k.Vernr == id && k.Kontonr == "3001");
            Assert.Equal("3010", crud.RetrieveItem("A:" + id).LedgerEntries[1].Account);
        }

        [Fact]
        public void AttachmentIsSavedInTheYearsFileArchive()
        {
            var context = Testdata.Demo(new DateTime(2026, 5, 1));
            var crud = new JournalEntryCRUD(_factory, context, null);
            // Names end in a counter that grows per entry, 1 then 2, and the stored file keeps all
            // four bytes in the year's document folder.
            var namn = crud.AddAttachedFile("LA:1", "application/pdf", new MemoryStream(new byte[] { 37, 80, 68, 70 }));
            Assert.Equal("5101-1-1.pdf", namn);
            Assert.Equal("5101-1-2.pdf", crud.AddAttachedFile("LA:1", "application/pdf", new MemoryStream(new byte[] { 1 })));
            Assert.Equal(4, new FileInfo(Path.Combine(context.PrimaryFiscalYear.DocumentDirectoryPath, namn)).Length);
            // Attaching to a missing entry throws ItemNotFoundException.
            Assert.Throws<ItemNotFoundException>(() => crud.AddAttachedFile("A:99", "application/pdf", new MemoryStream()));
        }

        [Fact]
        public void InvoiceIsSummedAndStoredWithItsRows()
        {
            var context = Testdata.Demo(new DateTime(2026, 5, 1));
            var crud = new InvoiceCRUD(_factory, context, null);
            var invoice = new Invoice { CustomerId = "K100", InvoiceDate = new DateTime(2026, 5, 2) };
            // Worked line amounts: 3 × 19.99 = 59.97, less 10 % gives 53.97; the Bok line is given
            // directly as 100.05; the third line is free text with no amount.
            invoice.InvoiceDetails.Add(new InvoiceDetail { PartDescription = "Kaffe", Quantity = 3, UnitPrice = 19.99m, Discount = 10, VATCategory = 1, AccountId = "3001" });
            invoice.InvoiceDetails.Add(new InvoiceDetail { PartDescription = "Bok", ItemSubtotal = 100.05m, VATCategory = 3, AccountId = "3001" });
            invoice.InvoiceDetails.Add(new InvoiceDetail { PartDescription = "Tack för ordern" });

            var svar = crud.Create(invoice);
            Assert.Equal("KA", svar.Journal);
            Assert.Equal(1, svar.Id);
            // 53.97 + 100.05 = 154.02; 25 % of 53.97 is 13.49 and 6 % of 100.05 is 6.00; 173.51
            // rounds to 174 with Avrundning 0.49, and two VAT rates make SammaMoms false.
            Assert.Equal(154.02m, svar.Totals.SumExMoms);
            Assert.Equal(13.49m, svar.Totals.Momsbel1);
            Assert.Equal(6.00m, svar.Totals.Momsbel3);
            Assert.Equal(174m, svar.Totals.FaktBel);
            Assert.Equal(0.49m, svar.Totals.Avrundning);
            Assert.False(svar.Totals.SammaMoms);

            var rader = new LazyLoadedTable<DRAD>(context.PrimaryFiscalYear.DatabasePath).ToList();
            // Stored rows keep input order, two article rows and one free-text row, each with its
            // rate type; the first row holds its amount after discount.
            Assert.Equal(new List<DRADTYP> { DRADTYP.Artikel, DRADTYP.Artikel, DRADTYP.FriText }, rader.Select(r => r.Radtyp).ToList());
            Assert.Equal(new List<SD_MOMSSATS> { SD_MOMSSATS.OREDUCERAD, SD_MOMSSATS.REDUCERAD_2, SD_MOMSSATS.OKEND }, rader.Select(r => r.Momssats).ToList());
            Assert.Equal(53.97m, rader[0].Radbelopp);
            Assert.Equal(174m, new LazyLoadedTable<KUNDFAKT>(context.PrimaryFiscalYear.DatabasePath).Single().Faktbel);

            // K999 is refused as unknown; after switching to K200 the invoice gets id 2, so the
            // refusal consumed no number.
            var okänd = new Invoice { CustomerId = "K999" };
            okänd.InvoiceDetails.Add(new InvoiceDetail { ItemSubtotal = 1, AccountId = "3001" });
            Assert.Throws<RelatedDataException>(() => crud.Create(okänd));
            okänd.CustomerId = "K200";
            Assert.Equal(2, crud.Create(okänd).Id);
        }

        [Fact]
        public void InvoiceRulesForDetailsAndCreditRounding()
        {
            // A detail line fails when it gives quantity, price and subtotal together, lacks an
            // account or has an empty one, has a price without a quantity, has quantity 1.234 when
            // Validate gets 2, or uses VAT category 7.
            Assert.Throws<EvveVia.ValidationException>(() => new InvoiceDetail { Quantity = 1, UnitPrice = 1, ItemSubtotal = 1, AccountId = "3001" }.Validate(1));
            Assert.Throws<EvveVia.ValidationException>(() => new InvoiceDetail { Quantity = 1, UnitPrice = 1 }.Validate(1));
            Assert.Throws<EvveVia.ValidationException>(() => new InvoiceDetail { Quantity = 1, UnitPrice = 1, AccountId = "" }.Validate(1));
            Assert.Throws<EvveVia.ValidationException>(() => new InvoiceDetail { UnitPrice = 1 }.Validate(1));
            Assert.Throws<EvveVia.ValidationException>(() => new InvoiceDetail { Quantity = 1.234m, UnitPrice = 1, AccountId = "3001" }.Validate(2));
            Assert.Throws<EvveVia.ValidationException>(() => new InvoiceDetail { VATCategory = 7 }.Validate(1));

            // Credit note: 25 % of -98.88 is -24.72, and the total -123.60 rounds to -124 with
            // Avrundning -0.40.
            var kredit = new KundfaktSummering(25, 12, 6);
            kredit.Summera(new List<InvoiceDetail> { new InvoiceDetail { ItemSubtotal = -98.88m, VATCategory = 1 } });
            Assert.Equal(-124m, kredit.Totals.FaktBel);
            Assert.Equal(-0.40m, kredit.Totals.Avrundning);

            var momsfri = new KundfaktSummering(25, 12, 6);
            // With the second argument true the 100 goes to Momsunderlag0 and Momsbel stays 0.
            momsfri.Summera(new List<InvoiceDetail> { new InvoiceDetail { ItemSubtotal = 100, VATCategory = 1 } }, true);
            Assert.Equal(100m, momsfri.Totals.Momsunderlag0);
            Assert.Equal(0m, momsfri.Totals.Momsbel);
            // Validate on a summation that never ran Summera throws.
            Assert.Throws<EvveVia.ValidationException>(() => new KundfaktSummering(25, 12, 6).Validate());
        }
    }
}
