/*
 * Reads and books verifications in the primary fiscal year. A verification is a VER record with
 * its KONTER lines and, when a supplier is given, a LEVFAKT record. Read joins the three on series
 * and number. Create writes them in that order after checking the year, the month lock, the
 * series, each referenced register entry and the balance. Ids of the form "Journal:Id" are mapped
 * to a series by SerieFromJournal and parsed by FindKey, and AddAttachedFile stores a file for an
 * existing verification.
 */
using Draravo;
using FendafenDatabase;
using FendafenInterface;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvveVia
{
    /// <summary>
    /// Verifikationer i det primära räkenskapsåret. En verifikations id är "{Journal}:{Id}", t.ex. "A:12" eller "LA:3".
    /// </summary>
    public class JournalEntryCRUD : BaseCRUD
    {
        private readonly ILog _log;

        public JournalEntryCRUD(ITableFactory tableFactory, IDraravoContext context, ILog log) : base(tableFactory)
        {
            _context = context;
            _log = log;
        }

        /// <summary>
        /// Serienumret för en verifikationsserie: siffror är numret, en bokstav A-Z dess plats (A = 1) och "LA" är 5101.
        /// Annan text ger null.
        /// </summary>
        public static int? SerieFromJournal(string journal)
        {
            // "LA" is tested first because it has two letters and would otherwise fall through to
            // int.TryParse and give null.
            if (journal == "LA")
            {
                return 5101;
            }
            // Only upper-case A-Z count: "C" gives 'C' - 'A' + 1 = 3, while "c" or "AB" go on to
            // the parse and end as null.
            if (journal != null && journal.Length == 1 && journal[0] >= 'A' && journal[0] <= 'Z')
            {
                return journal[0] - 'A' + 1;
            }
            // TryParse fails on null, so a null journal ends at the final return; "7" gives 7,
            // while "0" and "-2" fail the positive test.
            if (int.TryParse(journal, out int serie) && serie > 0)
            {
                return serie;
            }
            return null;
        }

        public JournalEntries RetrieveAll()
        {
            CheckCompanyAndFiscalYear();
            var result = new JournalEntries();
            result.AddRange(Read(v => true).OrderBy(j => j.JournalInt).ThenBy(j => j.Id));
            return result;
        }

        /// <summary>
        /// Kastar ItemNotFoundException när verifikationen saknas.
        /// </summary>
        public JournalEntry RetrieveItem(string id)
        {
            CheckCompanyAndFiscalYear();
            var key = FindKey(id);
            // An id that FindKey cannot parse and an id with no record both end in the same
            // ItemNotFoundException.
            var entry = key == null ? null : Read(v => v.Serie == key.Serie && v.Vernr == key.Vernr).FirstOrDefault();
            if (entry == null)
            {
                throw new ItemNotFoundException(string.Format("Verifikation \"{0}\" kan inte hämtas eftersom den inte finns.", id));
            }
            return entry;
        }

        /// <summary>
        /// Bokför verifikationen i det primära räkenskapsåret. Utan Id får den nästa nummer i serien.
        /// </summary>
        public JournalEntryResponse Create(JournalEntry entry)
        {
            CheckCompanyAndFiscalYear();
            // The entry, then each ledger line, is checked against its DataAnnotations attributes
            // before any date or register check.
            DataAnnotationsValidator.Validate(entry);
            entry.LedgerEntries.ForEach(DataAnnotationsValidator.Validate);

            var year = _context.PrimaryFiscalYear;
            var path = year.DatabasePath;
            var date = entry.JournalDate.Value;
            // The order of the checks decides which error a caller sees when several apply: first
            // date range, then closed year, month lock and series, then register lookups, balance
            // and finally a taken Id.
            if (!year.IsWithin(date))
            {
                throw new ValidationException(string.Format("Verifikationsdatum {0:yyyy-MM-dd} ligger utanför räkenskapsåret {1}.", date, year));
            }
            if (year.Closed)
            {
                throw new YearClosedException(string.Format("Räkenskapsåret {0} är avslutat.", year));
            }
            // The lock is looked up for the month of the verification date; a null Lock counts as
            // unlocked.
            var l = _context.GetLock(date);
            if (l != null && l.Locked)
            {
                throw new LockConflictException(string.Format("Perioden {0} är låst av {1}.", l.Month, l.LockedBy));
            }
            var serie = SerieFromJournal(entry.Journal);
            if (serie == null)
            {
                throw new ValidationException(string.Format("Verifikationsserie \"{0}\" finns inte.", entry.Journal));
            }

            // Lines marked Empty are dropped here, so they are neither checked, summed nor stored.
            var lines = entry.LedgerEntries.Where(e => !e.Empty).ToList();
            foreach (var line in lines)
            {
                // The translated id is written back onto the line because the KONTER insert below
                // stores AccountInternal, not the account as given.
                line.AccountInternal = _context.TranslatePresentationAccountToInternal(line.Account);
                if (line.AccountInternal == null || !Exists<KONTO>(path, line.AccountInternal))
                {
                    throw new RelatedDataException(string.Format("Konto \"{0}\" finns inte.", line.Account));
                }
                // Cost unit and project are optional; only a non-empty code must exist.
                if (!string.IsNullOrEmpty(line.CostUnit) && !Exists<KST>(path, line.CostUnit))
                {
                    throw new RelatedDataException(string.Format("Kostnadsställe \"{0}\" finns inte.", line.CostUnit));
                }
                if (!string.IsNullOrEmpty(line.Project) && !Exists<PROJEKT>(path, line.Project))
                {
                    throw new RelatedDataException(string.Format("Projekt \"{0}\" finns inte.", line.Project));
                }
            }
            if (!string.IsNullOrEmpty(entry.Supplier) && !Exists<LEV>(path, entry.Supplier))
            {
                throw new RelatedDataException(string.Format("Leverantör \"{0}\" finns inte.", entry.Supplier));
            }
            // A missing amount counts as 0. Lines of 1000, -800 and -200 sum to 0 and pass, while
            // 1000 and -900 are rejected.
            if (lines.Sum(e => e.Amount.GetValueOrDefault()) != 0)
            {
                throw new ValidationException("Verifikationens belopp balanserar inte, summan av konteringarna måste vara noll.");
            }

            // Only numbers in the same year and series count as taken, so "A:5" and "B:5" can both
            // exist.
            var taken = ReadRecords<VER>(path).Where(v => v.Rekar == year.InternalId && v.Serie == serie).Select(v => v.Vernr).ToList();
            if (entry.Id.HasValue && taken.Contains(entry.Id.Value))
            {
                throw new ItemAlreadyExistsException(string.Format("Verifikation \"{0}:{1}\" finns redan.", entry.Journal, entry.Id));
            }
            // An explicit Id is kept when it is free; otherwise taken numbers 1, 2 and 7 give 8,
            // and an empty series gives 1.
            int vernr = entry.Id ?? (taken.Count == 0 ? 1 : taken.Max() + 1);

            using (var ver = _tableFactory.CreateInstance<VER>(path))
            {
                Insert(ver, v =>
                {
                    v.Rekar = year.InternalId;
                    v.Serie = serie.Value;
                    v.Vernr = vernr;
                    v.Text = entry.Text;
                    v.Datum = date;
                    // Bokford records the day of booking, while Datum keeps the verification date
                    // checked above.
                    v.Bokford = DateTime.Today;
                    v.Sign = entry.EntryBy;
                    // Omslutn is the sum of the positive amounts: lines of 1000, 250 and -1250
                    // give 1250. A null amount fails the > 0 test, so Value is never read on null.
                    v.Omslutn = lines.Where(e => e.Amount > 0).Sum(e => e.Amount.Value);
                });
            }
            using (var konter = _tableFactory.CreateInstance<KONTER>(path))
            {
                // Rows are numbered from 1 in the order of the non-empty lines.
                int radnr = 0;
                foreach (var line in lines)
                {
                    Insert(konter, k =>
                    {
                        k.Rekar = year.InternalId;
                        k.Serie = serie.Value;
                        k.Vernr = vernr;
                        k.Radnr = ++radnr;
                        k.Kontonr = line.AccountInternal;
                        k.Kstnr = line.CostUnit;
                        k.Projnr = line.Project;
                        k.Belopp = line.Amount.GetValueOrDefault();
                        k.Valutakod = line.Currency;
                        k.Vbelopp = line.AmountInCurrency;
                        k.Kurs = line.ExchangeRate;
                        k.Datum = line.LedgerDate;
                        k.Text = line.Text;
                    });
                }
            }
            // The supplier invoice is written only when a supplier is set. Anknr takes the
            // verification number so Read can pair the invoice back by series and number.
            if (!string.IsNullOrEmpty(entry.Supplier))
            {
                using (var levfakt = _tableFactory.CreateInstance<LEVFAKT>(path))
                {
                    Insert(levfakt, f =>
                    {
                        f.Rekar = year.InternalId;
                        f.Serie = serie.Value;
                        f.Anknr = vernr;
                        f.Levnr = entry.Supplier;
                        f.Faktnr = entry.InvoiceNumber;
                        f.OCRnr = entry.OCRNumber;
                        f.Faktbel = entry.InvoiceTotal.GetValueOrDefault();
                        f.Valutakod = entry.Currency;
                        f.Vfaktbel = entry.InvoiceTotalInForeignCurrency;
                        f.ModNetdat = entry.DueDate;
                        f.ModAttest = entry.PaymentAuthorized;
                        f.ModAttsign = entry.AuthorizedBy;
                        f.Fangstref = entry.CaptureReference;
                        // A new supplier invoice starts with its whole amount owed and not
                        // settled, dated with the verification date.
                        f.Skuldsaldo = f.Faktbel;
                        f.Reglerad = false;
                        f.Senkondat = date;
                    });
                }
            }
            _log?.Info(string.Format("Verifikation {0}:{1} bokförd i {2}.", entry.Journal, vernr, year));
            return new JournalEntryResponse { FiscalYear = year.InternalId, Journal = entry.Journal, Id = vernr };
        }

        /// <summary>
        /// Sparar filen som "{Serie}-{Vernr}-{n}.pdf" i årets filarkiv och returnerar filnamnet.
        /// Kastar ItemNotFoundException när verifikationen saknas.
        /// </summary>
        public string AddAttachedFile(string id, string contentType, Stream stream)
        {
            // RetrieveItem runs the company and year check, rejects an unknown id and supplies
            // JournalInt and Id for the file name.
            var entry = RetrieveItem(id);
            var dir = _context.PrimaryFiscalYear.DocumentDirectoryPath;
            // CreateDirectory does nothing when the folder exists, so the first attachment of a
            // year creates it.
            Directory.CreateDirectory(dir);
            string name;
            int n = 0;
            // The counter rises until a free name is found: if names ending in -1.pdf and -2.pdf
            // exist, the new file ends in -3.pdf.
            do
            {
                name = string.Format("{0}-{1}-{2}.pdf", entry.JournalInt, entry.Id, ++n);
            } while (File.Exists(Path.Combine(dir, name)));
            using (var file = File.Create(Path.Combine(dir, name)))
            {
                stream.CopyTo(file);
            }
            return name;
        }

        /// <summary>
        /// Nyckeln för "{Journal}:{Id}" i det primära året, eller null när id inte har den formen.
        /// </summary>
        private RSV FindKey(string id)
        {
            // A null id becomes an empty string, so Split gives one part and the method returns
            // null. "A:12" gives series 1 and number 12, while "A:12:3" has three parts and gives
            // null.
            var parts = (id ?? "").Split(':');
            int? serie = parts.Length == 2 ? SerieFromJournal(parts[0]) : null;
            // When serie is null the || stops before parts[1] is read, so an id without a colon
            // never indexes past the array.
            if (serie == null || !int.TryParse(parts[1], out int vernr))
            {
                return null;
            }
            return new RSV(_context.PrimaryFiscalYear.InternalId, serie.Value, vernr);
        }

        /// <summary>
        /// Årets verifikationer som uppfyller villkoret, var och en med sina konteringar och ev. leverantörsfaktura.
        /// </summary>
        private IEnumerable<JournalEntry> Read(System.Func<VER, bool> where)
        {
            var path = _context.PrimaryFiscalYear.DatabasePath;
            var rekar = _context.PrimaryFiscalYear.InternalId;
            var vers = ReadRecords<VER>(path).Where(v => v.Rekar == rekar && where(v)).ToList();
            // All lines of the year are read once and grouped by (Serie, Vernr), so building each
            // entry is a lookup and not a new table read.
            var lines = ReadRecords<KONTER>(path).Where(k => k.Rekar == rekar).ToLookup(k => (k.Serie, k.Vernr));
            // ToDictionary throws ArgumentException if two LEVFAKT records of the year share Serie
            // and Anknr.
            var invoices = ReadRecords<LEVFAKT>(path).Where(l => l.Rekar == rekar).ToDictionary(l => (l.Serie, l.Anknr));
            return vers.Select(v =>
            {
                invoices.TryGetValue((v.Serie, v.Vernr), out LEVFAKT levfakt);
                var entry = new JournalEntry(v, levfakt, _context);
                // A verification without lines gets an empty list, because a lookup returns an
                // empty group for a missing key; lines keep their Radnr order.
                entry.LedgerEntries.AddRange(lines[(v.Serie, v.Vernr)].OrderBy(k => k.Radnr).Select(k => new LedgerEntry(k, _context)));
                // The lock state is set on each entry from the month of its own date.
                var l = _context.GetLock(v.Datum);
                if (l != null && l.Locked)
                {
                    entry.Locked = true;
                    entry.LockedBy = l.LockedBy;
                    entry.LockedDate = l.LockedDate;
                }
                return entry;
            }).ToList();
        }
    }
}
