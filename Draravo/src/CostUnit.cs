/*
 * Cost unit model with an Id and a Name. It is either built empty with a null context or copied
 * field by field from a KST database row, and both fields are checked by data annotations.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;
using FendafenDatabase;

namespace Draravo
{
    /// <summary>
    /// Representerar ett kostnadsställe i FIBU.
    /// </summary>
    [DataContract (Name="CostUnit", Namespace="https://api.acme.example/api/")]
    [DebuggerDisplay("{Id} - {Name}")]
    
    public class CostUnit : DraravoObject
    {
        /// <summary>
        /// Letters, including å ä ö, and digits only, at most ten characters. The pattern must
        /// cover the whole value.
        /// </summary>
        [Key()]
        [Display(Name="Id")]
        [DataMember (Order=1)]
        [RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage="Felaktigt ID")]
        [StringLength(10)]
        [Required(ErrorMessage="ID måste anges")]
        public string Id {get; set;}
        
        [DataMember (Order=2)]
        [Display(Name="Benämning")]
        [StringLength(30)]
        [Required(ErrorMessage="Benämning måste anges")]
        public string Name {get; set;}
        
        public CostUnit() : base (null) { }
        
        /// <summary>
        /// Copies Kstnr and Kstnamn unchanged. The context is only stored by the base class.
        /// </summary>
        public CostUnit(KST kst, IDraravoContext context) : base (context)
        {
            this.Id = kst.Kstnr;
            this.Name = kst.Kstnamn;
        }
    }
}
