/*
 * Customer model copied from a KUND database row. The single postal-address column is divided into
 * ZipCode and City through ZipAndCity, and the organization number is passed through
 * OrganizationId. Members other than Id and Name are omitted from output when null.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;
using FendafenDatabase;

namespace Draravo
{
	/// <summary>
	/// Representerar en kund i FIBU.
	/// </summary>
    [DataContract(Name="Customer", Namespace="https://api.acme.example/api/")]
    [DebuggerDisplay("{Id} - {Name}")]
	public class Customer : DraravoObject
	{
		/// <summary>
		/// Unlike the other models, Id and Name carry no validation attributes. Any string,
		/// including null, passes annotation validation.
		/// </summary>
		[Key()]
		[DataMember (Order=1)]
		public string Id {get; set;}
		
		[DataMember (Order=2)]
		public string Name {get; set;}

		/// <summary>
		/// With EmitDefaultValue false, a null address line is left out of the output instead of
		/// being written as empty.
		/// </summary>
		[DataMember (EmitDefaultValue=false, Order=3)]
		public string Address1 {get; set;}
		
		[DataMember (EmitDefaultValue=false, Order=4)]
		public string Address2 {get; set;}

		[DataMember (EmitDefaultValue=false, Order=5)]
		public string ZipCode {get; set;}
		
		[DataMember (EmitDefaultValue=false, Order=6)]
		public string City {get; set;}
		
		[DataMember (EmitDefaultValue=false, Order=7)]
		public string Country {get; set;}
		
		[DataMember (EmitDefaultValue=false, Order=8)]
		public string OrganizationId {get;set;}
		
		[DataMember (EmitDefaultValue=false, Order=9)]
		public string VatNr {get;set;}

		[DataMember (EmitDefaultValue=false, Order=10)]
		public string AssetAccount {get; set;}
		
		public Customer() : base (null) { }

		/// <summary>
		/// Name comes from Forepers, and AssetAccount from Fordkonto. The account number is copied
		/// raw, without the context translation Account uses.
		/// </summary>
		public Customer(KUND kund, IDraravoContext context) : base (context)
		{
			this.Id = kund.Kundnr;
			this.Name = kund.Forepers;
			this.Address1 = kund.Adress1;
			this.Address2 = kund.Adress2;
			// ZipCode and City both come from the one Postadr value. How it is divided depends on
			// ZipAndCity.
			ZipAndCity adr = new ZipAndCity(kund.Postadr);
			this.ZipCode = adr.ZIP;
			this.City = adr.City;
			this.Country = kund.Land;
			// The stored value is the text returned by OrganizationId.ToString, as in Company.
			this.OrganizationId = new OrganizationId(kund.Orgnr).ToString();
			this.VatNr = kund.Momsnr;
			this.AssetAccount = kund.Fordkonto;
		}

		/// <summary>
		/// Returns Id and Name joined by " - ", matching DebuggerDisplay.
		/// </summary>
		public override string ToString()
		{
			return this.Id + " - " + this.Name;
		}
	}
}
