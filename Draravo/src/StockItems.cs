using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Draravo 
{
    /// <summary>
    /// Kollektion av StockItem.
    /// </summary>
    [CollectionDataContract(Namespace = "https://api.ledger.example/api/")]
    public class StockItems : List<StockItem>
    {
    }
}
