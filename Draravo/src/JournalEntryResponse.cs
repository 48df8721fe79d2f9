/*
 * Response carrying the key of a journal entry: fiscal year, journal series, and the number within
 * that series, serialized in that order.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Draravo
{
    /// <summary>
    /// The debugger label joins Journal and Id with a colon.
    /// </summary>
    [DebuggerDisplay("{Journal}:{Id}")]
    [DataContract(Namespace = "https://api.ledger.example/api/")]
    public class JournalEntryResponse : DraravoResponseObject
    {
        [DataMember(Order = 1)]
        [Display(Name = "Räkenskapsår")]
        public int FiscalYear { get; set; }

        [DataMember(Order = 2)]
        [Display(Name = "Verifikationsserie")]
        public string Journal { get; set; }

        [DataMember(Order = 3)]
        [Display(Name = "Verifikationsnummer")]
        public int Id { get; set; }
    }
}
