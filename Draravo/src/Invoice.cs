/*
 * Defines the serializable invoice header and its list of lines, with data-contract member order
 * and data-annotation rules for lengths, ranges and required values. Only the two type flags hold
 * logic; everything else is plain data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendafenDatabase;
using System.Diagnostics;

namespace Draravo {
	[DataContract(Name = "Invoice", Namespace = Namespaces.API)]
    [DebuggerDisplay("{Account}, {LedgerDate}, {Amount}")]
    public class Invoice {
		/// <summary>
		/// Debit is the first member and so the enum default, which means an Invoice whose Type is
		/// never set reports IsDebitInvoice.
		/// </summary>
		[DataContract]
		public enum InvoiceType {
			[Display (Name = "Debetfaktura")]
			[EnumMember(Value = "debit")]
			debit,
			[Display (Name = "Kreditfaktura")]
			[EnumMember (Value = "credit")]
			credit,
		}

		[DataMember (Order = 1)]
		[Display(Name = "Fakturatyp")]
		public InvoiceType Type {get; set;}

		/// <summary>
		/// IsRequired only demands that the element be present when read. The Required annotation
		/// also rejects a null date during annotation validation.
		/// </summary>
		[DataMember (Order = 2, IsRequired = true)]
		[Display(Name = "Fakturadatum")]
		[Required(ErrorMessage = "Fakturadatum måste anges")]
		public DateTime? InvoiceDate {get; set;}

		[DataMember (Order = 3)]
		[Display(Name = "Leveranssätt")]
		[StringLength(35)]
		public string ModeOfDelivery {get; set;}

		[DataMember (Order = 4)]
		[Display(Name = "Leveransvillkor")]
		[StringLength(35)]
		public string TermsOfDelivery {get; set;}

		/// <summary>
		/// A present-but-null value passes annotation validation here because, unlike InvoiceDate,
		/// there is no Required annotation. OrderDate and PaymentDate work the same way.
		/// </summary>
		[DataMember (Order = 5, IsRequired = true)]
		[Display(Name = "Leveransdatum")]
		public DateTime? DeliveryDate {get; set;}

		[DataMember (Order = 6)]
		[Display(Name = "Följesedelnummer")]
		[StringLength(30)]
		public string DeliveryNoteNumber {get; set;}

		[DataMember (Order = 7, IsRequired = true)]
		[Display(Name = "Orderdatum")]
		public DateTime? OrderDate {get; set;}

		[DataMember (Order = 8, IsRequired = true)]
		[Display(Name = "Förfallodatum")]
		public DateTime? PaymentDate {get; set;}

        /// <summary>
        /// RangeAttribute treats null as valid, so a missing credit period is accepted while 0 or
        /// 1000 is rejected.
        /// </summary>
        [DataMember(Order = 9, IsRequired = true)]
        [Display(Name = "Kredittid")]
        [Range(1, 999, ErrorMessage = "Kredittiden måsta vara mellan 1 och 999 dagar.")]
        public int? CreditPeriod { get; set; }

		[DataMember (Order = 10, IsRequired = true)]
		[Display(Name = "Vår referens")]
		[StringLength(30)]
		public string SupplierReferencePerson {get; set;}

		[DataMember (Order = 11, IsRequired = true)]
		[Display(Name = "Vårt ordernr")]
		[StringLength(30)]
		public string SupplierOrderReference {get; set;}

		[DataMember (Order = 12, IsRequired = true)]
		[Display(Name = "Kundnr")]
		[StringLength(10)]
		public string CustomerId {get; set;}

		[DataMember (Order = 13, IsRequired = true)]
		[Display(Name = "Er referens")]
		[StringLength(30)]
		public string CustomerReferencePerson {get; set;}

		[DataMember (Order = 14, IsRequired = true)]
		[Display(Name = "Ert ordernr")]
		[StringLength(30)]
		public string CustomerOrderReference {get; set;}

		/// <summary>
		/// A new instance starts with an empty list, so rows can be added without a null check.
		/// </summary>
		[DataMember (Order = 15)]
		public List<InvoiceDetail> InvoiceDetails {get; set;} = new List<InvoiceDetail>();

		/// <summary>
		/// Exactly one of IsDebitInvoice and IsCreditInvoice is true while Type holds a declared
		/// member. A value cast outside the enum makes both false.
		/// </summary>
		public bool IsDebitInvoice {
			get {
				return Type == InvoiceType.debit;
			}
		}

		public bool IsCreditInvoice {
			get {
				return Type == InvoiceType.credit;
			}
		}
    }

}
