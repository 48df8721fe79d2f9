/*
 * Models a journal entry with its ledger lines and optional supplier-invoice fields for the
 * data-contract and XML serializers. JournalEntry and LedgerEntry each have a parameterless
 * constructor with a null context and one that copies a FendafenDatabase record. JournalEntry also
 * accepts an optional LEVFAKT that fills the supplier fields. The VER constructor leaves
 * LedgerEntries as a new empty list, and LedgerEntry instances are built from KONTER records by
 * their own constructor.
 */
using System;

using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

using FendafenDatabase;


using EvveVia;
using Draravo.Helpers;
using System.Diagnostics;

namespace Draravo {
	[DataContract(Namespace = Namespaces.API)]
	[XmlRoot(Namespace = Namespaces.API)]
    [DebuggerDisplay("{Journal}:{Id}")]
    public class JournalEntry : DraravoObject {

        /// <summary>
        /// Has no DataMember, so the data contract leaves it out. The VER constructor fills it from
        /// ver.Rekar.
        /// </summary>
        public int FiscalYear { get; set; }

		[DataMember(Order = 2)]
		[XmlElement]
		[RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage = "Felaktig verifikationsserie")]
		[Display(Name = "Verifikationsserie")]
		[Required(ErrorMessage = "Verifikationsserie måste anges")]
		[StringLength(4)]
		public string Journal { get; set; }

		/// <summary>
		/// Numeric form of the series. The VER constructor sets both this and Journal from
		/// ver.Serie, while the parameterless constructor leaves it at 0 beside Journal "A".
		/// </summary>
		public int JournalInt { get; set; }

		/// <summary>
		/// EmitDefaultValue = false omits the element while Id is null, as on an entry built by the
		/// parameterless constructor.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlElement]
        [Display(Name = "Verifikationsnummer")]
        public int? Id { get; set; }

		[DataMember(Order=4)]
		[XmlElement]
		[Display(Name = "Verifikationstext")]
		[StringLength(30)]
		public string Text { get; set; }

		[DataMember(Order = 5, IsRequired = true)]
		[XmlElement]
		[Display(Name = "Verifikationsdatum")]
		[Required(ErrorMessage = "Verifikationsdatum måste anges")]
		public DateTime? JournalDate { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Registreringsdatum")]
		public DateTime? EntryDate { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Signatur")]
		public string EntryBy { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Låst")]
		public bool? Locked { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Låsningsdatum")]
		public DateTime? LockedDate { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Låst av")]
		public string LockedBy { get; set; }

		// Supplier invoice properties

		[DataMember(Order = 11, IsRequired = true)]
		[XmlArray]
		[XmlArrayItem("LedgerEntry")]
		[Display(Name = "Konteringar")]
		public List<LedgerEntry> LedgerEntries { get; set; }

		/// <summary>
		/// Copied from ver.Omslutn but not part of the data contract.
		/// </summary>
		public decimal Total { get; set; }

		[DataMember(Order = 100)]
		[XmlElement]
		[Display(Name = "LeverantörsId")]
		[StringLength(10)]
		public string Supplier { get; set; }

		[DataMember(Order = 101)]
		[XmlElement]
		[Display(Name = "Fakturanummer")]
		[StringLength(15, ErrorMessage = "För långt fakturanummer")]
		public string InvoiceNumber { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "OCR-nummer")]
		[RegularExpression("[0-9]+", ErrorMessage = "Felaktigt OCR-nummer")]
		[StringLength(25)]
		public string OCRNumber { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Fakturabelopp")]
		public decimal? InvoiceTotal { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		[XmlElement]
		[RegularExpression("[A-Z]+", ErrorMessage = "Felaktig valuta")]
		[StringLength(3)]
		[Display(Name = "Valuta")]
		public string Currency { get; set; }

		[DataMember(Order = 105, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Fakturabelopp i utländsk valuta")]
		public decimal? InvoiceTotalInForeignCurrency { get; set; }

		[DataMember(Order = 106, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Förfallodatum")]
		public DateTime? DueDate { get; set; }

		[DataMember(Order = 107, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Attest")]
		public bool? PaymentAuthorized { get; set; }

		[DataMember(Order = 108, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Attestsignatur")]
		[StringLength(3)]
		public string AuthorizedBy { get; set; }

		[DataMember(Order = 150, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Fångstreferens")]
		[StringLength(15)]
		public string CaptureReference { get; set; }

		/// <summary>
		/// Get-only, so only a constructor can set it. The VER constructors build it from year,
		/// series and number, and the parameterless one leaves it null.
		/// </summary>
		public RSV RSV { get; }

		/// <summary>
		/// Starts with an empty ledger list and series "A", passing a null context to the base.
		/// </summary>
		public JournalEntry() : base(null) {
			LedgerEntries = new List<LedgerEntry> ();
			Journal = "A";
		}

        /// <summary>
        /// Delegates with a null LEVFAKT, so the supplier fields stay null.
        /// </summary>
        public JournalEntry(VER ver, IDraravoContext context) : this (ver, null, context) {
		}

		/// <summary>
		/// Locked is set to false here regardless of the record.
		/// </summary>
		public JournalEntry(VER ver, LEVFAKT levfakt, IDraravoContext context) : base (context) {
			RSV = new RSV(ver.Rekar, ver.Serie, ver.Vernr);
			FiscalYear = ver.Rekar;
			JournalInt = ver.Serie;
			Journal = ver.Serie.ToString();
			Id = ver.Vernr;
			Text = ver.Text;
			JournalDate = ver.Datum;
			EntryDate = ver.Bokford;
			EntryBy = ver.Sign;
			Locked = false;
			Total = ver.Omslutn;
			LedgerEntries = new List<LedgerEntry>();
			// Without levfakt, every member from order 100 onward stays null, and those marked
			// EmitDefaultValue = false are omitted from output.
			if (levfakt != null) {
				Supplier = levfakt.Levnr;
				InvoiceNumber = levfakt.Faktnr;
				OCRNumber = levfakt.OCRnr;
				InvoiceTotal = levfakt.Faktbel;
				DueDate = levfakt.ModNetdat;
				PaymentAuthorized = levfakt.ModAttest;
				AuthorizedBy = levfakt.ModAttsign;
				// Falls back to "SEK" when the IsNullOrEmpty extension reports the record's
				// currency code as empty.
				Currency = levfakt.Valutakod.IsNullOrEmpty() ? "SEK" : levfakt.Valutakod;
				InvoiceTotalInForeignCurrency = levfakt.Vfaktbel;
				CaptureReference = levfakt.Fangstref;
			}
		}
    }

	/// <summary>
	/// Collection contract, so a list of entries serializes as a named collection in the API
	/// namespace.
	/// </summary>
	[CollectionDataContract(Namespace = Namespaces.API)]
    public class JournalEntries : List<JournalEntry>
    {
    }

	/// <summary>
	/// One posting line of a journal entry. The KONTER constructor keeps the raw account and the
	/// keys of the parent entry, while the data contract exposes only the presentation account,
	/// dimensions, amounts, ledger date and text.
	/// </summary>
	[DataContract(Namespace = Namespaces.API)]
	[XmlType("LedgerEntry")]
    [DebuggerDisplay("{Account}, {LedgerDate}, {Amount}")]
    public class LedgerEntry : DraravoObject {
		[DataMember(Order=1)]
		[XmlElement]
		[Display(Name = "Kontonunmmer")]
		[RegularExpression("[0-9]+", ErrorMessage = "Felaktigt kontonummer")]
		[StringLength(6)]
        public string Account { get; set; }

        /// <summary>
        /// Raw account number as stored. Account holds the form translated by the context.
        /// </summary>
        public string AccountInternal { get; set; }

        public int FiscalYear { get; set; }

        /// <summary>
        /// Numeric series of the parent entry, unlike the string JournalEntry.Journal. The int
        /// property named JournalEntry below holds the parent entry's number.
        /// </summary>
        public int Journal { get; set; }

        public int JournalEntry { get; set; }

        [Display(Name = "Radnummer")]
        public int LineId { get; set; }

		[DataMember(Order=2)]
		[XmlElement]
		[RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage = "Felaktigt kostnadsställeid")]
        [Display(Name = "Kostnadsställe")]
		[StringLength(10)]
		public string CostUnit { get; set; }

		[DataMember(Order=3)]
		[XmlElement]
		[RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage = "Felaktigt projektid")]
        [Display(Name = "Projekt")]
		[StringLength(10)]
		public string Project { get; set; }

		[DataMember(Order=4)]
		[XmlElement]
        [Display(Name = "Belopp")]
		public decimal? Amount { get; set; }

		[DataMember(Order=5)]
		[XmlElement]
        [Display(Name = "Valuta")]
		public string Currency { get; set; }

		[DataMember(Order=6, EmitDefaultValue = false)]
		[XmlElement]
        [Display(Name = "Belopp i utländsk valuta")]
		public decimal? AmountInCurrency { get; set; }

		/// <summary>
		/// Copied from k.Kurs but not serialized, unlike Amount and AmountInCurrency.
		/// </summary>
		public decimal? ExchangeRate { get; set; }

		/// <summary>
		/// Not set by the KONTER constructor, which fills LedgerDate from k.Datum instead.
		/// </summary>
		[Display(Name = "Verifikationsdatum")]
		[DisplayFormat(ApplyFormatInEditMode = true, DataFormatString = "{0:yyyy-MM-dd}")]
		public DateTime? JournalDate { get; set; }

		[DataMember(Order=7, EmitDefaultValue = false)]
		[XmlElement]
		[Display(Name = "Avvikande huvudboksdatum")]
		[DisplayFormat(ApplyFormatInEditMode = true, DataFormatString = "{0:yyyy-MM-dd}")]
		public DateTime? LedgerDate { get; set; }

        public bool BaseForReversedVAT { get; set; }

        [DataMember(Order = 8)]
        [XmlElement]
		[Display(Name = "Radtext")]
		[StringLength(50)]
        public string Text { get; set; }

        /// <summary>
        /// True when account, cost unit, project, amount, ledger date and text are all blank.
        /// Currency, foreign amount, exchange rate and JournalDate are ignored, so a row with only
        /// a currency still counts as Empty.
        /// </summary>
        public bool Empty {
            get {
                if (!string.IsNullOrEmpty(Account))
                    return false;
                if (!string.IsNullOrEmpty(CostUnit))
                    return false;
                if (!string.IsNullOrEmpty(Project))
                    return false;
                if (Amount.HasValue)
                    return false;
                if (LedgerDate.HasValue)
                    return false;
                if (!Text.IsNullOrEmpty())
                    return false;
                return true;
            }
        }

		/// <summary>
		/// The KONTER constructor never sets BaseForReversedVAT, so it stays at the bool default of
		/// false there as well.
		/// </summary>
		public LedgerEntry() : base(null) {
			BaseForReversedVAT = false;
		}

		/// <summary>
		/// context is dereferenced to translate the account, so unlike in the base call it cannot
		/// be null here.
		/// </summary>
		public LedgerEntry(KONTER k, IDraravoContext context) : base(context)
        {
			AccountInternal = k.Kontonr;
			Account = context.TranslateInternalAccountToPresentation(k.Kontonr);
			FiscalYear = k.Rekar;
			Journal = k.Serie;
			JournalEntry = k.Vernr;
			LineId = k.Radnr;
			CostUnit = k.Kstnr;
			Project = k.Projnr;
			Amount = k.Belopp;
			Currency = k.Valutakod;
			AmountInCurrency = k.Vbelopp;
			ExchangeRate = k.Kurs;
			LedgerDate = k.Datum;
			Text = k.Text;
        }
    }
}
