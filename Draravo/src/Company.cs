/*
 * Company model exposed as a data contract. It is either empty with a null context, or copied from
 * a database FORETAG row. During the copy, the organization number passes through OrganizationId,
 * and a missing Fnr becomes a multiple of 1.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;
 
namespace Draravo
{
    /// <summary>
    /// Representerar ett företag.
    /// </summary>
    [DebuggerDisplay("{Id} - {Name}")]
    [DataContract (Name="Company", Namespace="https://api.acme.example/api/")]
    public class Company : DraravoObject
    {
        public Company () : base(null)
        {}

        /// <summary>
        /// Copies Kortnamn and Namn unchanged. The context is only handed to the base class.
        /// </summary>
        public Company(FendafenDatabase.FORETAG foretag, IDraravoContext context) : base (context)
        {
            this.Id = foretag.Kortnamn;
            this.Name = foretag.Namn;
            // The stored string is whatever OrganizationId.ToString returns for Orgnr, not the raw
            // column value.
            this.OrganizationId = new OrganizationId (foretag.Orgnr).ToString();
            // When Fnr is null, Multiple defaults to 1. When it has a value, that value is used
            // unchanged, zero included.
            if (foretag.Fnr.HasValue) {
                this.Multiple = foretag.Fnr.Value;
            } else {
                this.Multiple = 1;
            }
         }
        
        /// <summary>
        /// The whole string must be letters, including å ä ö, or digits, at most eight characters.
        /// </summary>
        [DataMember (Order = 1)]
        [Display(Name="Företagsid")]
        [RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage="Felaktigt företagsid")]
        [StringLength(8)]
        [Required(ErrorMessage="Företagsid måste anges")]
        public string Id {get; set;}

        [DataMember (Order=2)]
        [Display (Name="Företagsnamn")]
        [StringLength(30)]
        [Required(ErrorMessage="Företagsnamn måste anges")]
        public string Name {get; set;}

        /// <summary>
        /// Caps the string at thirteen characters. No pattern check is applied.
        /// </summary>
        [DataMember (Order = 3)]
        [Display(Name="Organisationsnummer")]
        [StringLength(13)]
           public string OrganizationId {get;set;}

        [DataMember (Order=4)]
        [Display(Name="Multipel")]
        public int Multiple {get; set;}

    }
}
