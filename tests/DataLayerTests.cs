/*
 * Checks the data layer on the sample data. It covers stepping and bounding of months held as
 * four-digit year-month numbers, and a table cursor that reads, finds, inserts and deletes. It
 * also covers choosing a company and fiscal year in the context, month locks read from settings
 * sections, and reading the accounts of the primary year. The rest checks the printed forms of
 * identity numbers and postcodes, sparse row matching and annotation validation. Several tests
 * work in the folder DEMO/2601 under Testdata.Kopia.
 */
using System;
using System.IO;
using System.Linq;
using Draravo;
using Draravo.CommonTypes;
using EvveVia;
using FendafenDatabase;
using FendafenInterface;
using Xunit;

namespace Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void ManadStepsAcrossYearEndAndGivesItsFirstAndLastDates()
        {
            // 2512 is year 25, month 12, so Nesta rolls over to 2601, and Foregaende of 2601 steps
            // back across the year end.
            var december = new Manad(2512);
            Assert.Equal(2601, december.Nesta.ToInt());
            Assert.Equal(2512, new Manad(2601).Foregaende.ToInt());
            Assert.Equal(new DateTime(2025, 12, 1), december.StartDatum);
            // 2402 is February of a leap year, so SlutDatum is the 29th.
            Assert.Equal(new DateTime(2024, 2, 29), new Manad("2402").SlutDatum);
            // 9903 lands in 1999 while 2512 lands in 2025, so a two-digit year can fall in either
            // century.
            Assert.Equal(new DateTime(1999, 3, 1), new Manad(9903).StartDatum);
            // A date maps to its month whatever the day: the 31st of March 2026 gives 2603.
            Assert.Equal(2603, new Manad(new DateTime(2026, 3, 31)).ToInt());
            Assert.True(december <= new Manad(2601) && new Manad(2601) >= december);
        }

        [Fact]
        public void TableCursorReadsFindsInsertsAndDeletes()
        {
            var dir = Path.Combine(Testdata.Kopia(), "DEMO", "2601");
            using (var kst = new TableFactory().CreateInstance<KST>(dir))
            {
                kst.LoadImage();
                kst.SettCursor(TA_POSITION.FIRST);
                Assert.Equal(TA_STATUS.OK, kst.LesPost(TA_RIKTNING.FÖRLÄNGS));
                Assert.Equal("10", kst.Current.Kstnr);
                Assert.Equal(TA_STATUS.OK, kst.LesPost(TA_RIKTNING.FÖRLÄNGS));
                // The third forward read fails, so the table starts with just the two records 10
                // and 20.
                Assert.NotEqual(TA_STATUS.OK, kst.LesPost(TA_RIKTNING.FÖRLÄNGS));

                Assert.NotEqual(TA_STATUS.OK, kst.Find("99", TA_SOKVILLK.EXAKTLIKA));
                Assert.Equal(TA_STATUS.OK, kst.Find("20", TA_SOKVILLK.EXAKTLIKA));
                Assert.Equal("Försäljning", kst.Current.Kstnamn);

                // A new record is made current and filled in, then written by NyPostFelkoll;
                // Kstnamn is left unset.
                kst.SetNewCurrentRecord();
                kst.Current.Kstnr = "30";
                kst.NyPostFelkoll();
            }
            // Read after the cursor is disposed, the new record 30 sits after 10 and 20.
            Assert.Equal(new[] { "10", "20", "30" }, new LazyLoadedTable<KST>(dir).Select(k => k.Kstnr));

            using (var kst = new TableFactory().CreateInstance<KST>(dir))
            {
                kst.Find("10", TA_SOKVILLK.EXAKTLIKA);
                // After 10 is deleted, Current is the record that followed it.
                Assert.Equal(TA_STATUS.OK, kst.TaBortFelkoll());
                Assert.Equal("20", kst.Current.Kstnr);
                kst.Find("30", TA_SOKVILLK.EXAKTLIKA);
                // This status is not OK, yet the snapshot below holds only 20, so 30 is gone as
                // well; 30 was the last record, so none follows it.
                Assert.NotEqual(TA_STATUS.OK, kst.TaBortFelkoll());
            }
            using (var snapshot = new SnapshotTable<KST>(dir))
                Assert.Equal(new[] { "20" }, snapshot.Select(k => k.Kstnr));
        }

        [Fact]
        public void ContextSelectsCompanyAndFiscalYear()
        {
            var context = new DraravoContext(Testdata.Kopia());
            context.SelectCompany("demo");
            Assert.Equal("Demo Bokföring AB", context.Company.Name);
            Assert.Equal("556677-8899", context.Company.OrganizationId);
            Assert.Throws<ItemNotFoundException>(() => context.SelectCompany("SAKNAS"));
            // The company folder is named as given, and Linux names are case-sensitive.
            context.SelectCompany("DEMO");

            // A date in 2025 selects year 2501, which is closed.
            context.SelectFiscalYear(new DateTime(2025, 6, 1));
            Assert.Equal("2501", context.PrimaryFiscalYear.Id);
            Assert.True(context.PrimaryFiscalYear.Closed);

            // As ContextCache does when no year holds the date.
            Assert.Throws<ItemNotFoundException>(() => context.SelectFiscalYear(new DateTime(2030, 1, 1)));
            // The last open year is 2601, and FiscalYears lists both years in id order.
            context.SelectLastOpenFiscalYear();
            Assert.Equal("2601", context.PrimaryFiscalYear.Id);
            Assert.False(context.PrimaryFiscalYear.Closed);
            Assert.Equal(new[] { "2501", "2601" }, context.FiscalYears.Select(f => f.Id));
        }

        [Fact]
        public void MonthLockIsReadFromTheYearsSettingsFile()
        {
            var context = Testdata.Demo(new DateTime(2026, 5, 1));
            // The lock is found by the month of the date, here 2603, in the year's settings file.
            var mars = context.GetLock(new DateTime(2026, 3, 10));
            Assert.True(mars.Locked);
            Assert.Equal("ABC", mars.LockedBy);
            Assert.Equal(new DateTime(2026, 4, 15), mars.LockedDate);
            Assert.False(context.GetLock(new DateTime(2026, 1, 10)).Locked);
            // February has no lock entry at all, so GetLock gives null rather than an unlocked
            // Lock.
            Assert.Null(context.GetLock(new DateTime(2026, 2, 10)));

            var ini = Path.GetTempFileName();
            // The section name holds the month, 9912 for December 1999. Last=J marks a lock, and
            // LastDatum=0100 comes out as 1 January 2000.
            File.WriteAllText(ini, "[REDPER 9912]\nLast=J\nLastDatum=0100\n[REDPER 0001]\nLast=j\n");
            var sektioner = new INIFileParser.IniFile(ini).Sections.Select(s => new Lock(s)).ToList();
            Assert.Equal(new DateTime(1999, 12, 1), sektioner[0].Month.StartDatum);
            Assert.Equal(new DateTime(2000, 1, 1), sektioner[0].LockedDate);
            // A lower-case j does not count as locked, and with no LastDatum the date stays at its
            // default.
            Assert.False(sektioner[1].Locked);
            Assert.Equal(new DateTime(), sektioner[1].LockedDate);
        }

        [Fact]
        public void AccountCrudReadsTheAccountsOfThePrimaryYear()
        {
            var crud = new AccountCRUD(new TableFactory(), Testdata.Demo(new DateTime(2026, 5, 1)));
            var accounts = crud.RetrieveAll();
            // The demo year holds eight accounts, returned sorted by id.
            Assert.Equal(8, accounts.Count);
            Assert.Equal(accounts.Select(a => a.Id).OrderBy(a => a), accounts.Select(a => a.Id));

            var hyra = crud.RetrieveItem("5010");
            Assert.Equal(Account.AccountType.cost, hyra.Type);
            Assert.Equal(Account.CombinationCheckType.mandatory, hyra.CostUnitCheck);
            var fel = Assert.Throws<ItemNotFoundException>(() => crud.RetrieveItem("9999"));
            Assert.Contains("9999", fel.Message);

            // A context with no company or fiscal year selected is refused with
            // BusinessLogicException.
            Assert.Throws<BusinessLogicException>(() => new AccountCRUD(new TableFactory(), new DraravoContext(Testdata.Kopia())).RetrieveAll());
        }

        [Fact]
        public void OrganizationIdAndZipAndCityForms()
        {
            // Ten digits get a hyphen after six and twelve digits get one after eight. A value of
            // any other length, and null, come back as given.
            Assert.Equal("556677-8899", new OrganizationId("5566778899").ToString());
            Assert.Equal("19800101-1234", new OrganizationId("198001011234").ToString());
            Assert.Equal("556677-889", new OrganizationId("556677-889").ToString());
            Assert.Null(new OrganizationId(null).ToString());

            // The postcode is the leading digits, with or without the inner space. Text with no
            // leading digits is all city, and ZIP stays null.
            var a = new ZipAndCity("111 22 Stockholm");
            Assert.Equal("111 22", a.ZIP);
            Assert.Equal("Stockholm", a.City);
            var b = new ZipAndCity("54321 Byn");
            Assert.Equal("54321", b.ZIP);
            Assert.Equal("Byn", b.City);
            var c = new ZipAndCity("Byn");
            Assert.Null(c.ZIP);
            Assert.Equal("Byn", c.City);
        }

        [Fact]
        public void RowMatchesOnlyWhenTheOtherHasEachOfItsFields()
        {
            // Matches is one-way: each field of this row must be present with the same value in
            // the other row, which may hold more fields.
            var rad = new Fendafen.SparseRow { ["Kstnr"] = "10" };
            Assert.True(rad.Matches(new Fendafen.SparseRow { ["Kstnr"] = "10", ["Kstnamn"] = "Administration" }));
            Assert.False(rad.Matches(new Fendafen.SparseRow { ["Kstnr"] = "20" }));
            Assert.False(rad.Matches(new Fendafen.SparseRow { ["Kstnamn"] = "Administration" }));
        }

        [Fact]
        public void ValidatorRefusesABadAccount()
        {
            var fel = Assert.Throws<EvveVia.ValidationException>(() =>
                DataAnnotationsValidator.Validate(new Account { Id = "12A", Name = "Test" }));
            Assert.Contains("Felaktigt kontonummer", fel.Message);
            DataAnnotationsValidator.Validate(new Account { Id = "1234", Name = "Test" });
        }
    }
}
