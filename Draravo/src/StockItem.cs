/*
 * Maps an ARTIKEL row's article number and name onto a serializable StockItem. The parameterless
 * constructor passes a null context to the base, while the other constructor copies Artnr and
 * Benemning from the row.
 */
using FendafenDatabase;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Draravo
{
    /// <summary>
    /// Artikel i artikelregistret.
    /// </summary>
    [DebuggerDisplay("{Id} - {Name}")]
    [DataContract(Name = "StockItem", Namespace = "https://api.ledger.example/api/")]
    public class StockItem : DraravoObject
    {
        /// <summary>
        /// Unik identifierare
        /// </summary>
        [Key]
        [DataMember(Order = 1)]
        [Display(Name = "Artikelnr"), Required(ErrorMessage = "Artikelnr måste anges"), StringLength(15)]
        public string Id { get; set; }

        /// <summary>
        /// Namnet på produkten
        /// </summary>
        [DataMember(Order = 2)]
        [Display(Name = "Benämning"), Required(ErrorMessage = "Benämning måste anges"), StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Skapar en ny instans av klassen StockItem.
        /// </summary>
        public StockItem() : base(null) { }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public StockItem(FendafenDatabase.ARTIKEL artikel, IDraravoContext context)
            : base(context)
        {
            // Values are copied as they stand, so the Required and StringLength limits are not
            // checked here.
            Id = artikel.Artnr;
            Name = artikel.Benemning;
        }

        public override string ToString()
        {
            // Joins Id and Name with a spaced dash; for example, 1001 and Skruv give 1001 - Skruv,
            // and a null Name leaves 1001 - .
            return Id + " - " + Name;
        }
    }
}
