using System.Collections.Generic;
using System.Runtime.Serialization;
 
namespace Draravo
{
    /// <summary>
    /// Representerar en lista med kostnadsställen i FIBU.
    /// </summary>
    [CollectionDataContract (Name="CostUnits", Namespace="https://api.acme.example/api/")]
    public class CostUnits : List<CostUnit> {}
}
