/*
 * Currency model holding a code, a name, an optional exchange rate and a factor. It is copied from
 * a VALUTA database row or left empty with a null context, and it is validated by data
 * annotations.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;
using FendafenDatabase;

namespace Draravo
{
    /// <summary>
    /// Representerar en valuta i FIBU.
    /// </summary>
    [DataContract (Name="Currency", Namespace="https://api.acme.example/api/")]
    [DebuggerDisplay("{Id} - {Name}")]
    public class Currency : DraravoObject
    {
        public Currency() : base (null) {}
        
        /// <summary>
        /// All four values come straight from the row. ExchangeRate stays null when Valutakurs is
        /// null.
        /// </summary>
        public Currency(VALUTA valuta, IDraravoContext context) : base (context)
        {
            this.Id = valuta.Valutakod;
            this.Name = valuta.Valutanamn;
    		this.ExchangeRate = valuta.Valutakurs;
    		this.Factor = valuta.Faktor;
        }
        
        /// <summary>
        /// Uppercase A to Z only, at most three characters, and the pattern must match the whole
        /// code. "SEK" passes, while "sek" and "SEK1" fail.
        /// </summary>
        [Key()]
        [DataMember (Order=1)]
        [Display(Name="Valutakod")]
        [RegularExpression("[A-Z]+", ErrorMessage="Felaktig valutakod")]
        [StringLength(3)]
        [Required(ErrorMessage="Valutakod måste anges")]
        public string Id {get; set;}

        [DataMember (Order = 2)]
        [Display(Name="Valutanamn")]
        [StringLength(30)]
        [Required(ErrorMessage="Valutanamn måste anges")]
        public string Name {get; set;}
        
        /// <summary>
        /// Nullable, and omitted from serialized output when null, so a currency without a rate
        /// produces no ExchangeRate element.
        /// </summary>
        [DataMember (EmitDefaultValue=false, Order=3)]
        [Display (Name="Växelkurs")]
        public decimal? ExchangeRate {get; set;}

    	/// <summary>
    	/// Factor is a non-nullable int, so it is always serialized, 0 included.
    	/// </summary>
    	[DataMember (Order=4)]
        [Display(Name="Faktor")]
        [Required(ErrorMessage="Faktor måste anges")]
        public int Factor {get; set;}

         /// <summary>
         /// Returns Id and Name joined by " - ". For example, "EUR - Euro".
         /// </summary>
         public override string ToString()
        {
            return this.Id + " - " + this.Name;
        }
    }
}
