/*
 * Account model that is validated by data annotations and serialized as a data contract. Nested
 * enums give each setting a serialized string through EnumMember and a label through Display. The
 * parameterless constructor fills in defaults. The other constructor copies a database KONTO row
 * and asks the context for presentation account numbers. Members marked IgnoreDataMember stay on
 * the object but are left out of serialized output.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using FendafenDatabase;


namespace Draravo
{
    /// <summary>
    /// Representerar ett konto/stödkonto i FIBU (inkl 7-konto för statistik).
    /// </summary>
    [DebuggerDisplay("{Id} - {Name}")]
    [DataContract (Name="Account", Namespace="https://api.acme.example/api/")]
    public class Account : DraravoObject
    {
        /// <summary>
        /// Typ av konto.
        /// </summary>
        /// <remarks>
        /// Namngivning av enum-värden enligt enligt Fendafen-namngivningskonvention.
        /// </remarks>
        [DataContract]
        public enum AccountType {
            
            /// <summary>
            /// Enum values in this type start at 1, so default(AccountType), which is 0, is not a
            /// named member. The parameterless constructor therefore sets every enum property
            /// explicitly.
            /// </summary>
            [Display(Name="Tillgång")]
            [EnumMember(Value="asset")]
            asset = 1,

            [Display(Name="Skuld")]
            [EnumMember(Value="liability")]
            liability = 2,
            
            [Display(Name="Intäkt")]
            [EnumMember(Value="income")]
            income = 3,
            
            [Display(Name="Kostnad")]
            [EnumMember(Value="cost")]
            cost = 4
        }

        /// <summary>
        /// På vilken sida det bokförs normalt på ett konto.
        /// </summary>
        /// <remarks>
        /// Namngivning av enum-värden enligt enligt Fendafen-namngivningskonvention.
        /// </remarks>
        [DataContract]
        public enum NormalTransactionType {
            
            [Display(Name="Båda")]
            [EnumMember(Value="both")]
            both = 1,

            [Display(Name="Debet")]
            [EnumMember(Value="debit")]
            debit = 2,
            
            [Display(Name="Kredit")]
            [EnumMember(Value="credit")]
            credit = 3
        }

        /// <summary>
        /// I vilken sida saldot alltid skall visas på
        /// </summary>
        /// <remarks>
        /// Namngivning av enum-värden enligt enligt Fendafen-namngivningskonvention.
        /// </remarks>
        [DataContract]
        public enum NormalBalanceType {
            
            [Display(Name="Båda")]
            [EnumMember(Value="both")]
            both = 1,

            [Display(Name="Debet")]
            [EnumMember(Value="debit")]
            debit = 2,
            
            [Display(Name="Kredit")]
            [EnumMember(Value="credit")]
            credit = 3
        }

        /// <summary>
        /// Uppförande för kostnadsställe och projekt
        /// </summary>
        /// <remarks>
        /// Namngivning av enum-värden enligt enligt Fendafen-namngivningskonvention.
        /// </remarks>
        [DataContract]
        public enum CombinationCheckType {
            
            [Display(Name="Kan anges")]
            [EnumMember(Value="none")]
            none = 1,

            [Display(Name="Måste anges")]
            [EnumMember(Value="mandatory")]
            mandatory = 2,
            
            [Display(Name="För ej anges")]
            [EnumMember(Value="prohibited")]
            prohibited = 3,
            
            [Display(Name="Sätts till")]
            [EnumMember(Value="autovalue")]
            autovalue = 4
        }

        /// <summary>
        /// Uppförande för kvantitetsredovisning
        /// </summary>
        [DataContract]
        public enum QuantityCheckType {
            
            [EnumMember(Value="none")]
            none = 1,

            [EnumMember(Value="prohibited")]
            prohibited = 2,
            
            [EnumMember(Value="mandatory")]
            mandatory = 3,
            
            [EnumMember(Value="warnifgiven")]
            warnifgiven = 4,
            
            [EnumMember(Value="warnifnotgiven")]
            warnifnotgiven = 5,

            [EnumMember(Value="autovalue")]
            autovalue = 6
        }
        
        /// <summary>
        /// RegularExpressionAttribute accepts a value only when the pattern matches the whole
        /// string, and StringLength caps it at six characters. "1910" passes, while "1910A" and
        /// "1234567" fail.
        /// </summary>
        [Key()]
        [DataMember (Order=1)]
        [Display(Name="Kontonummer")]
        [RegularExpression("[0-9]+", ErrorMessage="Felaktigt kontonummer")]
        [StringLength(6)]
        [Required(ErrorMessage="Kontonummer måste anges")]
        public string Id {get; set;}
        
        /// <summary>
        /// Always holds the KONTO row's Kontonr1, even when Id was taken from Kontonr2. It is not
        /// serialized.
        /// </summary>
        [IgnoreDataMember]
        public string InternalId {get; set;}
        
        [DataMember (Order=2)]
        [Display(Name="Namn")]
        [StringLength(30)]
        [Required(ErrorMessage="Kontonamn måste anges")]
        public string Name {get; set;}
        
        /// <summary>
        /// Validation passes for an unset value of 0 because Required only rejects null, and an
        /// enum is never null.
        /// </summary>
        [DataMember (Order=3)]
        [Display(Name="Typ")]
        [Required (ErrorMessage="Typ måste anges")]
        public AccountType Type {get; set;}
        

        /// <summary>
        /// Because EmitDefaultValue is false, the member is omitted from output when the value is
        /// false and written only when it is true.
        /// </summary>
        [DataMember (EmitDefaultValue=false, Order=4)]
        [Display(Name="Kontroll av normal kontering")]
        public bool CheckNormalTransaction {get; set;}
        
        [DataMember (Order=5)]
        [Display(Name="Normal kontering")]
        [Required (ErrorMessage="Normal kontering måste anges")]
        public NormalTransactionType NormalTransaction {get; set;}
        

        /// <summary>
        /// With EmitDefaultValue false, only the unnamed value 0 would be omitted. Every named
        /// member, from 1 to 3, is written.
        /// </summary>
        [DataMember (EmitDefaultValue=false, Order=6)]
        [Display (Name="Normalt saldo på kontot")]
        public NormalBalanceType NormalBalance {get;set;} 


        /// <summary>
        /// The values none, mandatory, prohibited and autovalue decide how a cost unit is handled.
        /// With autovalue, AutoCostUnit holds the value to set.
        /// </summary>
        [DataMember (Order=7)]
        [Display(Name="Kostnadsställekontroll")]
        [Required]
        public CombinationCheckType CostUnitCheck {get; set;}
        
        /// <summary>
        /// Accepts only letters, including å ä ö in both cases, and digits, up to ten characters. A
        /// null value is not checked by the pattern and is omitted from output.
        /// </summary>
        [DataMember (EmitDefaultValue=false, Order=8)]
        [Display(Name="Kostnadsställe")]
        [RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage="Felaktigt kostnadsställe")]
        [StringLength(10)]
        public string AutoCostUnit {get; set;}

        [DataMember (Order=9)]
        [Display(Name="Projektkontroll")]
        [Required]
        public CombinationCheckType ProjectCheck {get; set;}
        
        [DataMember (EmitDefaultValue=false, Order=10)]
        [Display(Name="Projekt")]
        [RegularExpression("[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage="Felaktigt projekt")]
        [StringLength(10)]
        public string AutoProject {get; set;}

        /// <summary>
        /// The four linked-account properties below use the same rules as Id: digits only, at most
        /// six characters. The KONTO constructor fills them through context translation.
        /// </summary>
        [DataMember (EmitDefaultValue=false, Order=11)]
        [Display(Name="Förteckning")]
        [RegularExpression("[0-9]+", ErrorMessage="Felaktigt kontonummer för förteckning")]
        [StringLength(6)]
        public string ControlAccount { get; set; }
        
        [DataMember (EmitDefaultValue=false, Order=12)]
        [Display(Name="Kontot avslutas mot")]
        [RegularExpression("[0-9]+", ErrorMessage="Felaktigt kontonummer för kontoavslut")]
        [StringLength(6)]
        public string ClosingAccount { get; set; }

        [DataMember (EmitDefaultValue=false, Order=13)]
        [Display(Name="Konto för förutbetalda kostnader/Upplupna intäkter")]
        [RegularExpression("[0-9]+", ErrorMessage="Felaktigt interimskonto")]
        [StringLength(6)]
        public string InterimAccount1 { get; set; }

        [DataMember (EmitDefaultValue=false, Order=14)]
        [Display(Name="Konto för förutbetalda intäkter/Upplupna kostnader")]
        [RegularExpression("[0-9]+", ErrorMessage="Felaktigt interimskonto")]
        [StringLength(6)]
        public string InterimAccount2 { get; set; }
        
        
        /// <summary>
        /// The value is kept in memory but never serialized. Null means the KONTO row carried no
        /// value.
        /// </summary>
        [IgnoreDataMember]
        [Display (Name="Vilande bortttagning")]
        public bool? Vilbort {get;set;} 

        [IgnoreDataMember]
        [Display(Name="Kvantitetskontroll")]
        public QuantityCheckType QuantityCheck {get; set;}

        [IgnoreDataMember]
        [Display(Name="Antal decimaler vid kvantitetsredovisning")]
        public int? Kdec {get; set;}

        [IgnoreDataMember]
        [Display(Name="Enhet")]
        [StringLength(6)]
        public string Unit {get; set;}

        [Display(Name="Varugrupp")]
        [IgnoreDataMember]
        [StringLength(10)]
        public string StockItemGroup {get; set;}

        [IgnoreDataMember]
        [StringLength(6)]
        public string Kontonr0 {get;set;}

        /// <summary>
        /// This property has no DataMember attribute, so DataContractSerializer leaves it out even
        /// though the class is a data contract. Required still applies during annotation
        /// validation.
        /// </summary>
        [Display(Name="Momskod")]
        [Required]
        public int VATCode {get; set;}

        /// <summary>
        /// Avdragsgill i Forskning och utveckling (Faroutbe)
        /// </summary>
        [IgnoreDataMember]
        [Display(Name="Avdrag FoU")]
        public bool RandDDeductible { get; set; }
        
        [IgnoreDataMember]
        [Display(Name="Sjuklön")]
        public bool Sickleave {get; set;}
        

        /// <summary>
        /// Derived from Type and not serialized. It is never stored, so it always follows the
        /// current Type.
        /// </summary>
        [IgnoreDataMember]
        public bool IsResultatkonto {
                get {
                    // True for income and cost. False for asset, liability and an unset 0.
                    return this.Type == AccountType.income || this.Type == AccountType.cost;
                }
            }

        /// <summary>
        /// Called only by the parameterless constructor. It gives each enum property a named member
        /// instead of 0 and turns CheckNormalTransaction on.
        /// </summary>
        private void SetDefaultValues()
        {
            this.Type = AccountType.income;
            this.NormalTransaction = NormalTransactionType.both;
            this.CostUnitCheck = CombinationCheckType.none;
            this.ProjectCheck = CombinationCheckType.none;
            this.CheckNormalTransaction = true;
            this.NormalBalance = NormalBalanceType.both;
            this.QuantityCheck = QuantityCheckType.none;
        }



        /// <summary>
        /// Passes a null context to the base class, so _context is null on objects created this
        /// way, for example by a deserializer or a form binder.
        /// </summary>
        public Account() : base (null)
        {
            this.SetDefaultValues();
        }
        

        /// <summary>
        /// Requires a non-null context with a PrimaryFiscalYear, because both are dereferenced
        /// before any field is copied.
        /// </summary>
        public Account(FendafenDatabase.KONTO konto, IDraravoContext context) : base (context)
        {
            // When the primary fiscal year is second-open (its previous year exists and is not
            // closed), the visible Id comes from Kontonr2. Otherwise it comes from Kontonr1.
            if (context.PrimaryFiscalYear.IsSecondOpen) {
                this.Id = konto.Kontonr2;
            } else {
                this.Id = konto.Kontonr1;
            }
            
            this.InternalId = konto.Kontonr1;
            this.Name = konto.Namn;
            this.Type = konto.Typ;
            this.NormalTransaction = konto.NK;
            this.VATCode = konto.Momsrad;
            this.CostUnitCheck = konto.REkoll;
            this.AutoCostUnit = konto.AutoKst;
            // The linked accounts are passed through the context rather than copied raw, so they
            // are presented in the same form as the chosen Id.
            this.ControlAccount = context.TranslateInternalAccountToPresentation(konto.Forteckn);
            this.ClosingAccount = context.TranslateInternalAccountToPresentation(konto.Motkonto);
            this.InterimAccount1 = context.TranslateInternalAccountToPresentation(konto.Ikonto1);
            this.InterimAccount2 = context.TranslateInternalAccountToPresentation(konto.Ikonto2);
            this.Vilbort = konto.Vilbort;
            this.AutoProject = konto.AutoProj;
            // ProjectCheck is read from Momskoll through .Value, with no HasValue check. The row
            // must carry a value, or the read throws.
            this.ProjectCheck = konto.Momskoll.Value;
            // Only Kvantkoll falls back: a null value becomes QuantityCheckType.none instead of
            // throwing.
            if (konto.Kvantkoll.HasValue) {
                this.QuantityCheck = konto.Kvantkoll.Value;
            } else {
                this.QuantityCheck = QuantityCheckType.none;
            }
            this.Kdec = konto.Kdec;
            this.Unit = konto.Enhet;
            this.StockItemGroup = konto.Vgrupp;
            // Normsaldo and NKkont are read through .Value, the same way as Momskoll, so they must
            // be present in the row.
            this.NormalBalance = konto.Normsaldo.Value;
            this.CheckNormalTransaction = konto.NKkont.Value;
            this.Kontonr0 = konto.Kontonr0;
            this.RandDDeductible = konto.AvdragFoU;
            this.Sickleave = konto.Sjuklon;
        }
        
        /// <summary>
        /// Same format as DebuggerDisplay. Id "1910" and Name "Kassa" give "1910 - Kassa".
        /// </summary>
        public override string ToString()
        {
            return this.Id + " - " + this.Name;
        }
    }
}
