/*
 * Looks up one supplier invoice of the primary year by its arrival number and wraps it in a
 * PaymentInfo.
 */
using Draravo;
using FendafenDatabase;
using FendafenInterface;
using log4net;
using System.Linq;

namespace EvveVia
{
    /// <summary>
    /// Betalningsinformation för leverantörsfakturor i det primära räkenskapsåret.
    /// </summary>
    public class PaymentInfoCRUD : BaseCRUD
    {
        private readonly ILog _log;

        public PaymentInfoCRUD(ITableFactory tableFactory, IDraravoContext context, ILog log) : base(tableFactory)
        {
            _context = context;
            _log = log;
        }

        /// <summary>
        /// id är leverantörsfakturans ankomstnummer; kastar ItemNotFoundException när fakturan saknas.
        /// </summary>
        public PaymentInfo RetrieveItem(string id)
        {
            CheckCompanyAndFiscalYear();
            var rekar = _context.PrimaryFiscalYear.InternalId;
            // The id is compared as text with Anknr.ToString() within the primary year's Rekar, so
            // "12" matches 12 but "012" or " 12" match nothing, and a null id finds no record.
            var levfakt = ReadRecords<LEVFAKT>(_context.PrimaryFiscalYear.DatabasePath)
                .FirstOrDefault(l => l.Rekar == rekar && l.Anknr.ToString() == id);
            if (levfakt == null)
            {
                throw new ItemNotFoundException(string.Format("Leverantörsfaktura \"{0}\" kan inte hämtas eftersom den inte finns.", id));
            }
            return new PaymentInfo(levfakt, _context);
        }
    }
}
