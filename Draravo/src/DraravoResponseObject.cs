/*
 * Empty data-contract base from which the response types in this document derive.
 */
using System.Runtime.Serialization;

namespace Draravo
{
    [DataContract]
    public class DraravoResponseObject
    {
    }
}
