/*
 * Defines the project record and its list type for the API data contract, plus AttachFileResponse,
 * which carries a single InternalId.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Runtime.Serialization;//  DataContract, DataMember
using FendafenDatabase;
using EvveVia;
using System.Diagnostics;

namespace Draravo {
    [DataContract(Name = "Project", Namespace = Namespaces.API)]
    [DebuggerDisplay("{Id} - {Name}")]
    public class Project : DraravoObject {

        /// <summary>
        /// Required rejects null or empty. The pattern and length limit the rest to at most ten
        /// letters (including å, ä, ö) or digits, matched across the whole string.
        /// </summary>
        [Key]
        [Display(Name = "Id")]
        [DataMember(Order=1)]
        [RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage = "Felaktigt ID")]
        [Required(ErrorMessage = "ID måste anges")]
        [StringLength(10)]
        public string Id { get; set; }

        [Display(Name = "Benämning")]
        [DataMember(Order=2)]
        [Required(ErrorMessage = "Benämning måste anges")]
        [StringLength(30)]
        public string Name { get; set; }

        [Display(Name = "Pågående")]
        [DataMember(Order=3)]
        public bool Active { get; set; }

        /// <summary>
        /// New projects default to active.
        /// </summary>
        public Project() : base(null) {
            Active = true;
        }

        /// <summary>
        /// Active is the inverse of proj.Avslutat.
        /// </summary>
        public Project(PROJEKT proj, IDraravoContext context) : base(context) {
            Id = proj.Projnr;
            Name = proj.ProjNamn;
            Active = !proj.Avslutat;
        }
    }

    /// <summary>
    /// Collection contract, so a list of projects serializes as a named collection in the API
    /// namespace.
    /// </summary>
    [CollectionDataContract(Namespace = Namespaces.API)]
    public class Projects : List<Project> {
    }

    [DataContract(Namespace = Namespaces.API)]
    public class AttachFileResponse : DraravoResponseObject {
        [Display(Name = "Internt filnamn")]
        [DataMember (Order = 1)]
        public string InternalId { get; set; }
    }
}
