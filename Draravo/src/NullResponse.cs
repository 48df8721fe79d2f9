/*
 * Member-less response that serializes as an empty element, for replies carrying no data.
 */
using System.Runtime.Serialization;

namespace Draravo
{
    [DataContract(Namespace = "https://api.ledger.example/api/")]
    public class NullResponse : DraravoResponseObject
    {
    }
}
