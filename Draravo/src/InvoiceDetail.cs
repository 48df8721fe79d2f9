/*
 * Models one invoice line and classifies it by which fields are filled. Empty looks only at the
 * amount fields, ErTom looks at every field, and ErFritextrad matches a description-only row.
 * Radtyp and Momssats build on ErTom and ErFritextrad to map the row to FendafenDatabase codes,
 * and CalculatedSubtotal derives the line amount from quantity, unit price and discount. Validate
 * runs the annotation checks, then the decimal-place checks, then the rules tying quantity, unit
 * price, subtotal and account together, throwing on the first failure.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Draravo {

	[DataContract(Name = "InvoiceDetail", Namespace = Namespaces.API)]
    [DebuggerDisplay("{AccountId}: {Quantity}*{UnitPrice}-{Discount}% -> {ItemSubtotal}")]
	public class InvoiceDetail {

        [DataMember(Order = 1, IsRequired = true)]
        public string PartNumber { get; set; }


        [DataMember(Order = 2, IsRequired = true)]
        public string PartDescription { get; set; }


        /// <summary>
        /// The range allows six integer digits. The two-decimal limit is enforced separately in
        /// Validate.
        /// </summary>
        [DataMember(Order = 3, IsRequired = true)]
        [System.ComponentModel.DataAnnotations.Range(-999999.99, 999999.99, ErrorMessage = "Ogiltigt antal, högst sex siffror får anges.")]
        public decimal? Quantity { get; set; }


        [DataMember(Order = 4, IsRequired = true)]
        public string UnitOfMeasure { get; set; }


        [DataMember(Order = 5, IsRequired = true)]
        [System.ComponentModel.DataAnnotations.Range(-999999.99, 999999.99, ErrorMessage = "Ogiltigt styckepris, högst sex siffror får anges.")]
        public decimal? UnitPrice { get; set; }


        [DataMember(Order = 6, IsRequired = true)]
        [System.ComponentModel.DataAnnotations.Range(0, 99.99, ErrorMessage = "Ogiltig rabatt, maximalt 99,9%.")]
        public decimal? Discount { get; set; }


        [DataMember(Order = 7, IsRequired = true)]
        [System.ComponentModel.DataAnnotations.Range(-999999499.49, 999999499.49, ErrorMessage = "Ogiltigt radbelopp, högst nio siffror får anges.")]
        public decimal? ItemSubtotal { get; set; }


        [DataMember(Order = 8, IsRequired = true)]
        [System.ComponentModel.DataAnnotations.RegularExpression("[0-3]", ErrorMessage = "Felaktig momskod")]
        public Nullable<int> VATCategory { get; set; }


        [DataMember(Order = 9, IsRequired = true)]
        [System.ComponentModel.DataAnnotations.RegularExpression("[0-9]+", ErrorMessage = "Felaktigt kontonummer")]
        public string AccountId { get; set; }

        /// <summary>
        /// Returns null unless both Quantity and UnitPrice are set, and a missing Discount counts
        /// as 0 percent. It rounds to two decimals away from zero: 1 × 2.345 gives 2.35 and −2.345
        /// gives −2.35, where banker's rounding would give 2.34. With Quantity 4, UnitPrice 12.50
        /// and Discount 10, the result is 4 × 12.50 × 0.9 = 45.00.
        /// </summary>
        public decimal? CalculatedSubtotal {
			get {
				if (!Quantity.HasValue)
					return null;
				if (!UnitPrice.HasValue)
					return null;
				decimal discount = 0;
				if (Discount.HasValue)
					discount = Discount.Value;
                return Math.Round(Quantity.Value * UnitPrice.Value * (1 - discount / 100), 2, MidpointRounding.AwayFromZero);
			}
		}

		/// <summary>
		/// False when quantity and unit price are both set, or when a subtotal is set. A row with
		/// only one of quantity or unit price still counts as Empty, and Validate rejects it in its
		/// else branch.
		/// </summary>
		public bool Empty {
			get {
				if (Quantity.HasValue)
					if (UnitPrice.HasValue)
						return false;
				if (ItemSubtotal.HasValue)
					return false;
				return true;
			}
		}

        /// <summary>
        /// True only when all nine data fields are null or empty. Unlike Empty, it also counts the
        /// text fields and the VAT category.
        /// </summary>
        public bool ErTom {
            get {
                if (!string.IsNullOrEmpty(PartNumber))
                    return false;
                if (!string.IsNullOrEmpty(PartDescription))
                    return false;
                if (Quantity.HasValue)
                    return false;
                if (!string.IsNullOrEmpty(UnitOfMeasure))
                    return false;
                if (UnitPrice.HasValue)
                    return false;
                if (Discount.HasValue)
                    return false;
                if (ItemSubtotal.HasValue)
                    return false;
                if (VATCategory.HasValue)
                    return false;
                if (!string.IsNullOrEmpty(AccountId))
                    return false;
                return true;
            }
        }

        public bool HarAntalOchApris {
            get {
                return Quantity.HasValue && UnitPrice.HasValue;
            }
        }

        /// <summary>
        /// True when the row has neither a unit price nor a subtotal. Quantity is not consulted.
        /// </summary>
        public bool SaknarBelopp {
            get {
                return !UnitPrice.HasValue && !ItemSubtotal.HasValue;
            }
        }

        /// <summary>
        /// A row with a description and nothing else qualifies. PartNumber is not checked, so a
        /// filled part number does not stop a row from being free text.
        /// </summary>
        public bool ErFritextrad {
            get {
                if (Quantity.HasValue)
                    return false;
                if (!string.IsNullOrEmpty(UnitOfMeasure))
                    return false;
                if (UnitPrice.HasValue)
                    return false;
                if (Discount.HasValue)
                    return false;
                if (ItemSubtotal.HasValue)
                    return false;
                if (VATCategory.HasValue)
                    return false;
                if (!string.IsNullOrEmpty(AccountId))
                    return false;
                return !string.IsNullOrEmpty(PartDescription);
            }
        }

        /// <summary>
        /// ErTom is tested first. Because ErFritextrad requires a description, the two cannot both
        /// hold, and every other row, including one with only a part number, becomes Artikel.
        /// </summary>
        public FendafenDatabase.DRADTYP Radtyp {
            get {
                if (ErTom)
                    return FendafenDatabase.DRADTYP.Tom;
                if (ErFritextrad)
                    return FendafenDatabase.DRADTYP.FriText;
                return FendafenDatabase.DRADTYP.Artikel;
            }
        }

        /// <summary>
        /// Blank and free-text rows get OKEND whatever VATCategory holds. A null category and any
        /// value outside 0–3 both fall back to MOMSFRI, so category 7 maps the same as category 0.
        /// </summary>
        public SD_MOMSSATS Momssats {
            get {
                if (ErTom || ErFritextrad)
                    return SD_MOMSSATS.OKEND;
        		if (!VATCategory.HasValue)
        			return SD_MOMSSATS.MOMSFRI;

                switch (VATCategory.Value) {
                	case 0:
                		return SD_MOMSSATS.MOMSFRI;
                	case 1:
                		return SD_MOMSSATS.OREDUCERAD;
                	case 2:
                		return SD_MOMSSATS.REDUCERAD_1;
                	case 3:
                		return SD_MOMSSATS.REDUCERAD_2;
                }
                return SD_MOMSSATS.MOMSFRI;
            }
        }

        /// <summary>
        /// nr is the row number and is used only to build messages. Each check throws on failure,
        /// so later checks run only when earlier ones pass.
        /// </summary>
        public void Validate(int nr) {
            EvveVia.DataAnnotationsValidator.Validate(this);
            KundfaktSummering.CheckMaxDecimals(Quantity, 2, string.Format("Ogiltigt antal på fakturarad {0}, högst två decimaler får anges.", nr));
            KundfaktSummering.CheckMaxDecimals(UnitPrice, 2, string.Format("Ogiltigt enhetspris på fakturarad {0}, högst två decimaler får anges.", nr));
            KundfaktSummering.CheckMaxDecimals(Discount, 2, string.Format("Ogiltig rabattsats på fakturarad {0}, högst två decimaler får anges.", nr));
            KundfaktSummering.CheckMaxDecimals(ItemSubtotal, 2, string.Format("Ogiltigt radbelopp på fakturarad {0}, högst två decimaler får anges.", nr));
            if (!Empty) {
	            // A row priced only by ItemSubtotal reaches this call with a null
	            // CalculatedSubtotal.
	            KundfaktSummering.CheckMinMax(CalculatedSubtotal, string.Format("Kombinationen av antal, apris och rabatt ger en för stor radtotal på fakturarad {0}.", nr));
            	// A row is priced either by quantity times unit price or by an explicit subtotal,
            	// never both.
            	if (Quantity.HasValue && UnitPrice.HasValue && ItemSubtotal.HasValue)
            		throw new EvveVia.ValidationException(string.Format("Fakturarad {0} får inte innehålla både antal, apris och radtotal.", nr));
            	if (string.IsNullOrEmpty(AccountId))
            		throw new EvveVia.ValidationException(string.Format("Kontonummer saknas på en fakturarad {0}.", nr));
            } else {
            	// Empty holds here, so at most one of quantity and unit price is set. Either one
            	// alone is an incomplete pair and is rejected.
            	if (UnitPrice.HasValue)
            		throw new EvveVia.ValidationException(string.Format("På fakturarad {0} finns apris, men inte antal.", nr));
            	if (Quantity.HasValue)
            		throw new EvveVia.ValidationException(string.Format("På fakturarad {0} finns antal, men inte apris.", nr));
            }
        }
    }

}
