using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Draravo
{
    /// <summary>
    /// Kollektion av Supplier.
    /// </summary>
    [CollectionDataContract(Namespace = "https://api.ledger.example/api/")]
    public class Suppliers : List<Supplier>
    {
    }
}
