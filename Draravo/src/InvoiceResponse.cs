/*
 * Response identifying an invoice by fiscal year, journal series and number, together with the
 * Invoice and its InvoiceTotals. The DataMember orders fix the sequence of serialized elements.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Draravo
{
    /// <summary>
    /// The debugger label shows only Id, so entries from different journals or years can look
    /// alike.
    /// </summary>
    [DebuggerDisplay("{Id}")]
    [DataContract(Namespace = "https://api.ledger.example/api/")]
    public class InvoiceResponse : DraravoResponseObject
    {
        [DataMember(Order = 1), Display(Name = "Räkenskapsår")]
        public int FiscalYear { get; set; }

        [DataMember(Order = 2), Display(Name = "Verifikationsserie")]
        public string Journal { get; set; }

        [DataMember(Order = 3), Display(Name = "Verifikationsnummer")]
        public int Id { get; set; }

        [DataMember(Order = 4)]
        public Invoice Invoice { get; set; }

        [DataMember(Order = 5)]
        public InvoiceTotals Totals { get; set; }
    }
}
