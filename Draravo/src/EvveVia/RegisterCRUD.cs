/*
 * Generic read access to register tables. The caller supplies a function that turns a record into
 * an API item, a function giving the item's id and a not-found message with {0} for that id.
 * RetrieveAll reads every record and sorts by id, and RetrieveItem finds one record with Find. The
 * subclasses bind these for each table, and CompaniesCRUD reads from the data directory instead of
 * a fiscal year.
 */
using Draravo;
using FendafenDatabase;
using FendafenInterface;
using System;
using System.Collections.Generic;

namespace EvveVia
{
    /// <summary>
    /// Läsning av ett register (en tabell med en post per objekt) i det primära räkenskapsårets databas.
    /// </summary>
    public class RegisterCRUD<TRecord, TItem, TList> : BaseCRUD
        where TRecord : class, new()
        where TList : List<TItem>, new()
    {
        /// <summary>
        /// Called for each record read, both for the full list and for a single lookup.
        /// </summary>
        private readonly Func<TRecord, IDraravoContext, TItem> _create;
        private readonly Func<TItem, string> _id;
        /// <summary>
        /// A format string; {0} is replaced by the requested id.
        /// </summary>
        private readonly string _notFoundMessage;

        public RegisterCRUD(ITableFactory tableFactory, IDraravoContext context, Func<TRecord, IDraravoContext, TItem> create, Func<TItem, string> id, string notFoundMessage)
            : base(tableFactory)
        {
            _context = context;
            _create = create;
            _id = id;
            _notFoundMessage = notFoundMessage;
        }

        /// <summary>
        /// Each read gets the path through this property, so the company and year check runs on
        /// every call unless a subclass overrides it.
        /// </summary>
        protected virtual string DatabasePath
        {
            get
            {
                CheckCompanyAndFiscalYear();
                return _context.PrimaryFiscalYear.DatabasePath;
            }
        }

        /// <summary>
        /// Alla objekt sorterade på id. Ett id som förekommer två gånger kastar ArgumentException.
        /// </summary>
        public TList RetrieveAll()
        {
            // SortedList orders the ids with the default string comparer. Add throws
            // ArgumentException on a duplicate id and ArgumentNullException on a null one.
            var items = new SortedList<string, TItem>();
            foreach (var record in ReadRecords<TRecord>(DatabasePath))
            {
                var item = _create(record, _context);
                items.Add(_id(item), item);
            }
            var result = new TList();
            result.AddRange(items.Values);
            return result;
        }

        /// <summary>
        /// Kastar ItemNotFoundException när id saknas.
        /// </summary>
        public TItem RetrieveItem(string id)
        {
            using (var table = _tableFactory.CreateInstance<TRecord>(DatabasePath))
            {
                // Autolas is called on the opened table before Find.
                table.Autolas();
                // Any status other than OK, not only EJ_HITTAD, is reported as not found.
                if (table.Find(id, TA_SOKVILLK.EXAKTLIKA) != TA_STATUS.OK)
                {
                    throw new ItemNotFoundException(string.Format(_notFoundMessage, id));
                }
                // The item is built from Current while the table is still open, before the using
                // block disposes it.
                return _create(table.Current, _context);
            }
        }
    }

    /// <summary>
    /// Företagen i datamappen; inget företag behöver vara valt.
    /// </summary>
    public class CompaniesCRUD : RegisterCRUD<FORETAG, Company, Companies>
    {
        public CompaniesCRUD(ITableFactory tableFactory, IDraravoContext context)
            : base(tableFactory, context, (r, c) => new Company(r, c), i => i.Id, "Företag \"{0}\" kan inte hämtas eftersom det inte finns.") { }

        /// <summary>
        /// Companies are read from the data directory and not from a fiscal year's database. This
        /// override skips CheckCompanyAndFiscalYear, so companies can be listed before one is
        /// selected.
        /// </summary>
        protected override string DatabasePath => _context.DataDirectory;
    }

    public class CostUnitCRUD : RegisterCRUD<KST, CostUnit, CostUnits>
    {
        public CostUnitCRUD(ITableFactory tableFactory, IDraravoContext context)
            : base(tableFactory, context, (r, c) => new CostUnit(r, c), i => i.Id, "Kostnadsställe \"{0}\" kan inte hämtas eftersom det inte finns.") { }
    }

    public class CurrenciesCRUD : RegisterCRUD<VALUTA, Currency, Currencies>
    {
        public CurrenciesCRUD(ITableFactory tableFactory, IDraravoContext context)
            : base(tableFactory, context, (r, c) => new Currency(r, c), i => i.Id, "Valuta \"{0}\" kan inte hämtas eftersom den inte finns.") { }
    }

    public class CustomersCRUD : RegisterCRUD<KUND, Customer, Customers>
    {
        public CustomersCRUD(ITableFactory tableFactory, IDraravoContext context)
            : base(tableFactory, context, (r, c) => new Customer(r, c), i => i.Id, "Kund \"{0}\" kan inte hämtas eftersom den inte finns.") { }
    }

    public class ProjectsCRUD : RegisterCRUD<PROJEKT, Project, Projects>
    {
        public ProjectsCRUD(ITableFactory tableFactory, IDraravoContext context)
            : base(tableFactory, context, (r, c) => new Project(r, c), i => i.Id, "Projekt \"{0}\" kan inte hämtas eftersom det inte finns.") { }
    }

    public class SuppliersCRUD : RegisterCRUD<LEV, Supplier, Suppliers>
    {
        public SuppliersCRUD(ITableFactory tableFactory, IDraravoContext context)
            : base(tableFactory, context, (r, c) => new Supplier(r, c), i => i.Id, "Leverantör \"{0}\" kan inte hämtas eftersom den inte finns.") { }
    }

    public class FiscalYearsCRUD : BaseCRUD
    {
        public FiscalYearsCRUD(ITableFactory tableFactory, IDraravoContext context) : base(tableFactory)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the context's fiscal years in the order it gives them, after the same company
        /// and year check the other readers use.
        /// </summary>
        public FiscalYears RetrieveAll()
        {
            CheckCompanyAndFiscalYear();
            var result = new FiscalYears();
            result.AddRange(_context.FiscalYears);
            return result;
        }
    }
}
