using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Draravo
{
	/// <summary>
	/// Bas för up-anropande i Edisons anropsstruktur.
	/// </summary>
    [DataContract]
	public class DraravoObject {
	    /// <summary>
	    /// Konstruktor
	    /// </summary>
	    /// <param name="context">Context</param>
        public DraravoObject(IDraravoContext context) {
            // Context is null for the parameterless constructors. DataContractSerializer runs no
            // constructor at all, so after deserialization _context is null as well.
            _context = context;
        }

        /// <summary>
	    /// Context.
	    /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public IDraravoContext _context;
    }
}
