using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Draravo
{
    /// <summary>
    /// Representerar en lista med räkenskapsår.
    /// </summary>
    [CollectionDataContract(Namespace="https://api.acme.example/api/")]
    public class FiscalYears : List<FiscalYear> {}
}
