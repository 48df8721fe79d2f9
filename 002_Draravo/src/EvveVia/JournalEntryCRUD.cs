using Draravo;
using FendafenDatabase;
using FendafenInterface;
using log4net;
using System.Collections.Generic;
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
            if (journal == "LA")
            {
                return 5101;
            }
            if (journal != null && journal.Length == 1 && journal[0] >= 'A' && journal[0] <= 'Z')
            {
                return journal[0] - 'A' + 1;
            }
            if (int.TryParse(journal, out int serie) && serie > 0)
            {
                return serie;
            }
            return null;
        }

        public JournalEntries RetreiveAll()
        {
            CheckCompanyAndFiscalYear();
            var result = new JournalEntries();
            result.AddRange(Read(v => true).OrderBy(j => j.JournalInt).ThenBy(j => j.Id));
            return result;
        }

        /// <summary>
        /// Kastar ItemNotFoundException när verifikationen saknas.
        /// </summary>
        public JournalEntry RetreiveItem(string id)
        {
            CheckCompanyAndFiscalYear();
            var key = FindKey(id);
            var entry = key == null ? null : Read(v => v.Serie == key.Serie && v.Vernr == key.Vernr).FirstOrDefault();
            if (entry == null)
            {
                throw new ItemNotFoundException(string.Format("Verifikation \"{0}\" kan inte hämtas eftersom den inte finns.", id));
            }
            return entry;
        }

        /// <summary>
        /// Nyckeln för "{Journal}:{Id}" i det primära året, eller null när id inte har den formen.
        /// </summary>
        private RSV FindKey(string id)
        {
            var parts = (id ?? "").Split(':');
            int? serie = parts.Length == 2 ? SerieFromJournal(parts[0]) : null;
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
            var lines = ReadRecords<KONTER>(path).Where(k => k.Rekar == rekar).ToLookup(k => (k.Serie, k.Vernr));
            var invoices = ReadRecords<LEVFAKT>(path).Where(l => l.Rekar == rekar).ToDictionary(l => (l.Serie, l.Anknr));
            return vers.Select(v =>
            {
                invoices.TryGetValue((v.Serie, v.Vernr), out LEVFAKT levfakt);
                var entry = new JournalEntry(v, levfakt, _context);
                entry.LedgerEntries.AddRange(lines[(v.Serie, v.Vernr)].OrderBy(k => k.Radnr).Select(k => new LedgerEntry(k, _context)));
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
