/*
 * Saves a customer invoice. Each row is validated with its 1-based row number, the customer must
 * exist, and KundfaktSummering computes the totals at 25, 12 and 6 percent before the next invoice
 * number is taken. The header goes into KUNDFAKT and the rows into DRAD under that number. The
 * response echoes the invoice together with its totals.
 */
using Draravo;
using FendafenDatabase;
using FendafenInterface;
using log4net;
using System.Linq;

namespace EvveVia
{
    /// <summary>
    /// Kundfakturor (serie "KA") i det primära räkenskapsåret.
    /// </summary>
    public class InvoiceCRUD : BaseCRUD
    {
        private readonly ILog _log;

        public InvoiceCRUD(ITableFactory tableFactory, IDraravoContext context, ILog log) : base(tableFactory)
        {
            _context = context;
            _log = log;
        }

        /// <summary>
        /// Summerar fakturan med momssatserna 25, 12 och 6 % och sparar den under nästa fakturanummer.
        /// </summary>
        public InvoiceResponse Create(Invoice invoice)
        {
            CheckCompanyAndFiscalYear();
            var details = invoice.InvoiceDetails;
            // Rows are validated before the customer lookup and before any record is written, so a
            // bad row stops the save early.
            for (int i = 0; i < details.Count; i++)
            {
                details[i].Validate(i + 1);
            }

            var year = _context.PrimaryFiscalYear;
            var path = year.DatabasePath;
            // The null test comes first so Exists is never asked about a missing customer number;
            // both cases give the same RelatedDataException.
            if (invoice.CustomerId == null || !Exists<KUND>(path, invoice.CustomerId))
            {
                throw new RelatedDataException(string.Format("Kund \"{0}\" finns inte.", invoice.CustomerId));
            }

            // Summera fills the totals from the rows, and Validate runs on them before the invoice
            // number is chosen or anything is written.
            var summering = new KundfaktSummering(25, 12, 6);
            summering.Summera(details);
            summering.Validate();
            var totals = summering.Totals;

            // Numbers come from every KUNDFAKT record read from the year's database, without a
            // Rekar filter; existing 1, 2 and 5 give 6, and an empty table gives 1.
            var numbers = ReadRecords<KUNDFAKT>(path).Select(k => k.Fakturanr).ToList();
            int nr = numbers.Count == 0 ? 1 : numbers.Max() + 1;

            // The header is inserted before the rows. Both use the same nr and Rekar, which is how
            // a DRAD row is tied to its KUNDFAKT.
            using (var kundfakt = _tableFactory.CreateInstance<KUNDFAKT>(path))
            {
                Insert(kundfakt, k =>
                {
                    k.Rekar = year.InternalId;
                    k.Fakturanr = nr;
                    k.Kundnr = invoice.CustomerId;
                    k.Typ = invoice.Type;
                    k.Fakturadatum = invoice.InvoiceDate;
                    k.Leveranssatt = invoice.ModeOfDelivery;
                    k.Leveransvillkor = invoice.TermsOfDelivery;
                    k.Leveransdatum = invoice.DeliveryDate;
                    k.Foljesedelnr = invoice.DeliveryNoteNumber;
                    k.Orderdatum = invoice.OrderDate;
                    k.Forfallodatum = invoice.PaymentDate;
                    k.Kredittid = invoice.CreditPeriod;
                    k.VarReferens = invoice.SupplierReferencePerson;
                    k.VartOrdernr = invoice.SupplierOrderReference;
                    k.ErReferens = invoice.CustomerReferencePerson;
                    k.ErtOrdernr = invoice.CustomerOrderReference;
                    k.SumExMoms = totals.SumExMoms;
                    k.Momsunderlag0 = totals.Momsunderlag0;
                    k.Momsunderlag1 = totals.Momsunderlag1;
                    k.Momsunderlag2 = totals.Momsunderlag2;
                    k.Momsunderlag3 = totals.Momsunderlag3;
                    k.Momsbel1 = totals.Momsbel1;
                    k.Momsbel2 = totals.Momsbel2;
                    k.Momsbel3 = totals.Momsbel3;
                    k.Momsbel = totals.Momsbel;
                    k.Avrundning = totals.Avrundning;
                    k.Faktbel = totals.FaktBel;
                });
            }
            using (var drad = _tableFactory.CreateInstance<DRAD>(path))
            {
                for (int i = 0; i < details.Count; i++)
                {
                    var d = details[i];
                    Insert(drad, r =>
                    {
                        r.Rekar = year.InternalId;
                        r.Fakturanr = nr;
                        // Row numbers start at 1 in list order, matching the numbers passed to
                        // Validate above.
                        r.Radnr = i + 1;
                        r.Radtyp = d.Radtyp;
                        r.Momssats = d.Momssats;
                        r.Artnr = d.PartNumber;
                        r.Benamning = d.PartDescription;
                        r.Antal = d.Quantity;
                        r.Enhet = d.UnitOfMeasure;
                        r.Apris = d.UnitPrice;
                        r.Rabatt = d.Discount;
                        r.Radbelopp = d.ItemSubtotal;
                        r.Kontonr = d.AccountId;
                    });
                }
            }
            _log?.Info(string.Format("Kundfaktura {0} sparad för kund {1}.", nr, invoice.CustomerId));
            // Journal is always "KA" for customer invoices, and Id is the invoice number just
            // assigned.
            return new InvoiceResponse { FiscalYear = year.InternalId, Journal = "KA", Id = nr, Invoice = invoice, Totals = totals };
        }
    }
}
