/*
 * Maps a LEV supplier row onto a serializable Supplier. It splits the postal address into ZipCode
 * and City, formats the organisation number, and converts the cost and liability accounts from
 * internal to presentation form through the context. The internal account values are kept in
 * properties without DataMember, so they are not serialized. Optional members use EmitDefaultValue
 * = false, so null strings, and DirectDebit when false, are left out of the output.
 */
using FendafenDatabase;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Draravo
{
    /// <summary>
    /// Leverantörsregistret.
    /// </summary>
    [DebuggerDisplay("{Id} - {Name}")]
    [DataContract(Name = "Supplier", Namespace = "https://api.ledger.example/api/")]
    public class Supplier : DraravoObject
    {
        [Key]
        [DataMember(Order =1)]
        [Display(Name = "Id")]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        [Display(Name = "Namn")]
        public string Name { get; set; }

        /// <summary>
        /// A null value here is omitted from serialized output, and the same holds for each member
        /// through Currency (for DirectDebit, the value false).
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        [Display(Name = "Adressrad 1")]
        public string Address1 { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 4)]
        [Display(Name = "Adressrad 2")]
        public string Address2 { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 5)]
        [Display(Name = "Postnummer")]
        public string ZipCode { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 6)]
        [Display(Name = "Ort")]
        public string City { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 7)]
        [Display(Name = "Land")]
        public string Country { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 8)]
        [Display(Name = "Organisationsnummer")]
        public string OrganizationId { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 9)]
        [Display(Name = "VAT-nummer")]
        public string VatNr { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 10)]
        [Display(Name = "Bankgironummer")]
        public string BGiro { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 11)]
        [Display(Name = "Plusgironummer")]
        public string PGiro { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 12)]
        [Display(Name = "Autogiro")]
        public bool DirectDebit { get; set; }

        /// <summary>
        /// RegularExpressionAttribute must match the whole value and StringLength caps it at 6, so
        /// 2440 passes while 24-40 or 1234567 fail; null or empty passes both checks.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 15)]
        [Display(Name = "Skuldkonto")]
        [RegularExpression("[0-9]+", ErrorMessage = "Felaktigt kontonummer för skuldkonto")]
        [StringLength(6)]
        public string LiabilityAccount { get; set; }

        /// <summary>
        /// Holds the account as stored in LEV; without DataMember it is not serialized.
        /// </summary>
        public string LiabilityAccountInternal { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 16)]
        [Display(Name = "Kostnadskonto")]
        [RegularExpression("[0-9]+", ErrorMessage = "Felaktigt kontonummer för kostnadskonto")]
        [StringLength(6)]
        public string CostAccount { get; set; }

        public string CostAccountInternal { get; set; }

        /// <summary>
        /// Only uppercase letters, at most three, pass: SEK does, while sek or SEKR do not.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 17)]
        [Display(Name = "Valuta")]
        [RegularExpression("[A-Z]+", ErrorMessage = "Felaktig valuta")]
        [StringLength(3)]
        public string Currency { get; set; }

        #region Begin Konstruktor

        /// <summary>
        /// Skapar en ny instans av klassen Supplier.
        /// </summary>
        public Supplier() : base(null) { }

        public Supplier(FendafenDatabase.LEV lev, IDraravoContext context) : base(context)
        {
            Id = lev.Levnr;
            Name = lev.Levnamn;
            Address1 = lev.Adress1;
            Address2 = lev.Adress2;

            // ZipCode and City both come from the single Postadr value, split by ZipAndCity.
            var postAdr = new ZipAndCity(lev.Postadr);
            ZipCode = postAdr.ZIP;
            City = postAdr.City;

            Country = lev.Land;

            var organizationNumber = new OrganizationId(lev.Orgnr);
            OrganizationId = organizationNumber.ToString();

            VatNr = lev.VATnr;
            BGiro = lev.Bgnr;
            PGiro = lev.Pgnr;
            DirectDebit = lev.Autogiro;
            try
            {
                // Any failure to translate the cost account leaves CostAccount null, which
                // EmitDefaultValue then omits, while CostAccountInternal still keeps the raw
                // value.
                CostAccount = context.TranslateInternalAccountToPresentation(lev.Kostkto);
            }
            catch (Exception)
            {
                CostAccount = null;
            }

            CostAccountInternal = lev.Kostkto;
            // Unlike the cost account, this translation is not guarded, so an exception here
            // propagates out of the constructor.
            LiabilityAccount = context.TranslateInternalAccountToPresentation(lev.Skuldkto);
            LiabilityAccountInternal = lev.Skuldkto;
        }


        /// <summary>
        /// Same format as StockItem.ToString: Id, a spaced dash, then Name.
        /// </summary>
        public override string ToString()
        {
            // Produce a name similar to that used when looking up a supplier in Draravo.
            return Id + " - " + Name;
        }
        #endregion EndAv Konstruktor
    }
}
