/*
 * Serializable error payload with root element Error in an empty namespace, carrying one Message.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Draravo
{
    [DataContract(Name = "Error", Namespace = "")]
    [DebuggerDisplay("{Message}")]
    public class ErrorResponse
    {
        [DataMember(Order = 1)]
        public string Message { get; set; }
    }
}
