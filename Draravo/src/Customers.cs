using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Draravo
{
	/// <summary>
	/// Representerar en lista med kunder i FIBU
	/// </summary>
    [CollectionDataContract (Namespace="https://api.acme.example/api/")]
	public class Customers : List<Customer>{}
}
