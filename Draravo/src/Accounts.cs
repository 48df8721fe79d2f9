using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Draravo
{
    /// <summary>
    /// Representerar en lista med konton/stödkonton i FIBU (inkl 7-konto för statistik).
    /// </summary>
    [DebuggerDisplay("{Id} - {Name}")]
    [CollectionDataContract (Namespace="https://api.acme.example/api/")]
    public class Accounts : List<Account> {}
}
