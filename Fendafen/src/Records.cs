/*
 * Record classes for the database tables, one property per stored field, with the DataAnnotations
 * Key attribute on one property in each class. JournalEntryCRUD writes VER, KONTER and LEVFAKT
 * together. InvoiceCRUD writes KUNDFAKT and DRAD. The register readers turn FORETAG, KST, VALUTA,
 * KUND, LEV and PROJEKT records into API items.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Draravo;

namespace FendafenDatabase
{
    /// <summary>Radtyp på en kundfakturarad.</summary>
    public enum DRADTYP
    {
        /// <summary>
        /// DRAD.Radtyp takes these values, copied unchanged from each invoice row by InvoiceCRUD.
        /// </summary>
        Tom,
        FriText,
        Artikel
    }

    /// <summary>Status för ett räkenskapsår; FiscalYear avgör vilka som räknas som avslutade.</summary>
    public enum ARS_STATUS_ENUM
    {
        Invalid,
        Unclosed,
        AutoClosed,
        Manually_closed,
        Closed,
        Forced_Closed
    }

    /// <summary>Företag.</summary>
    public class FORETAG
    {
        /// <summary>
        /// FORETAG records are read from the data directory by CompaniesCRUD, whose RetrieveItem
        /// passes the requested id to Find.
        /// </summary>
        [Key]
        public string Kortnamn { get; set; }
        public string Namn { get; set; }
        public string Orgnr { get; set; }
        public int? Fnr { get; set; }
    }

    /// <summary>Räkenskapsår; månaderna som yyMM.</summary>
    public class REKAR
    {
        /// <summary>
        /// Start_man and Slut_man hold months as yyMM numbers, the form Manad(int) reads; 2601 is
        /// January 2026.
        /// </summary>
        [Key]
        public int Start_man { get; set; }
        public int Slut_man { get; set; }
        public int? Foreg_ar { get; set; }
        public ARS_STATUS_ENUM Status { get; set; }
    }

    /// <summary>Konto; Kontonr2 är numret i det andra öppna årets kontoplan.</summary>
    public class KONTO
    {
        /// <summary>
        /// JournalEntryCRUD checks each ledger account with Exists&lt;KONTO&gt; against the
        /// internal id from TranslatePresentationAccountToInternal, so this table is searched with
        /// internal account ids.
        /// </summary>
        [Key]
        public string Kontonr1 { get; set; }
        public string Kontonr2 { get; set; }
        public string Kontonr0 { get; set; }
        public string Namn { get; set; }
        public Account.AccountType Typ { get; set; }
        public string Enhet { get; set; }
        public Account.NormalTransactionType NK { get; set; }
        public int Momsrad { get; set; }
        public Account.CombinationCheckType REkoll { get; set; }
        public string AutoKst { get; set; }
        public string Forteckn { get; set; }
        public string Motkonto { get; set; }
        public string Ikonto1 { get; set; }
        public string Ikonto2 { get; set; }
        public bool? Vilbort { get; set; }
        public string AutoProj { get; set; }
        public Account.CombinationCheckType? Momskoll { get; set; }
        public Account.QuantityCheckType? Kvantkoll { get; set; }
        public int? Kdec { get; set; }
        public string Vgrupp { get; set; }
        public Account.NormalBalanceType? Normsaldo { get; set; }
        public bool? NKkont { get; set; }
        public bool AvdragFoU { get; set; }
        public bool Sjuklon { get; set; }
    }

    /// <summary>Budgetpost för ett konto och räkenskapsår (Rekar).</summary>
    public class BUDGET
    {
        /// <summary>
        /// Rekar ties the row to a fiscal year, while Key sits on the account number.
        /// </summary>
        public int Rekar { get; set; }
        [Key]
        public string Kontonr1 { get; set; }
        public string Kontonr2 { get; set; }
        public int Budgetnr { get; set; }
        public int Dim { get; set; }
        public string Spec { get; set; }
        public decimal? Budget { get; set; }
        public decimal? B1 { get; set; }
        public decimal? B2 { get; set; }
        public decimal? B3 { get; set; }
        public decimal? B4 { get; set; }
        public decimal? B5 { get; set; }
        public decimal? B6 { get; set; }
        public decimal? B7 { get; set; }
        public decimal? B8 { get; set; }
        public decimal? B9 { get; set; }
        public decimal? B10 { get; set; }
        public decimal? B11 { get; set; }
        public decimal? B12 { get; set; }
        public decimal? B13 { get; set; }
        public decimal? B14 { get; set; }
        public decimal? B15 { get; set; }
        public decimal? B16 { get; set; }
        public decimal? B17 { get; set; }
        public decimal? B18 { get; set; }
        public int Fordeln { get; set; }
    }

    /// <summary>Kostnadsställe.</summary>
    public class KST
    {
        /// <summary>
        /// A non-empty CostUnit on a ledger line must exist as a KST record before it is stored as
        /// KONTER.Kstnr.
        /// </summary>
        [Key]
        public string Kstnr { get; set; }
        public string Kstnamn { get; set; }
    }

    /// <summary>Valuta.</summary>
    public class VALUTA
    {
        [Key]
        public string Valutakod { get; set; }
        public string Valutanamn { get; set; }
        public decimal? Valutakurs { get; set; }
        public int Faktor { get; set; }
    }

    /// <summary>Kund.</summary>
    public class KUND
    {
        /// <summary>
        /// InvoiceCRUD requires the invoice's CustomerId to exist as a KUND record before it saves
        /// anything.
        /// </summary>
        [Key]
        public string Kundnr { get; set; }
        public string Forepers { get; set; }
        public string Adress1 { get; set; }
        public string Adress2 { get; set; }
        public string Postadr { get; set; }
        public string Land { get; set; }
        public string Orgnr { get; set; }
        public string Momsnr { get; set; }
        public string Fordkonto { get; set; }
    }

    /// <summary>Leverantör.</summary>
    public class LEV
    {
        /// <summary>
        /// A verification with a Supplier is booked only when that supplier exists here; the code
        /// is then stored in LEVFAKT.Levnr.
        /// </summary>
        [Key]
        public string Levnr { get; set; }
        public string Levnamn { get; set; }
        public string Adress1 { get; set; }
        public string Adress2 { get; set; }
        public string Postadr { get; set; }
        public string Land { get; set; }
        public string Orgnr { get; set; }
        public string VATnr { get; set; }
        public string Bgnr { get; set; }
        public string Pgnr { get; set; }
        public bool Autogiro { get; set; }
        public string Kostkto { get; set; }
        public string Skuldkto { get; set; }
    }

    /// <summary>Projekt.</summary>
    public class PROJEKT
    {
        /// <summary>
        /// A non-empty Project on a ledger line must exist here before it is stored as
        /// KONTER.Projnr.
        /// </summary>
        [Key]
        public string Projnr { get; set; }
        public string ProjNamn { get; set; }
        public bool Avslutat { get; set; }
    }

    /// <summary>Artikel.</summary>
    public class ARTIKEL
    {
        [Key]
        public string Artnr { get; set; }
        public string Benemning { get; set; }
    }

    /// <summary>Verifikation; nyckeln är Rekar, Serie och Vernr.</summary>
    public class VER
    {
        public int Rekar { get; set; }
        public int Serie { get; set; }
        /// <summary>
        /// Only Vernr carries Key, but JournalEntryCRUD filters VER on Rekar and Serie as well, so
        /// the same number can appear in several series and years.
        /// </summary>
        [Key]
        public int Vernr { get; set; }
        public string Text { get; set; }
        public DateTime Datum { get; set; }
        /// <summary>
        /// Create sets Bokford to the day of booking and Datum to the verification date.
        /// </summary>
        public DateTime? Bokford { get; set; }
        public string Sign { get; set; }
        /// <summary>
        /// Create stores the sum of the positive line amounts here; since the lines must balance to
        /// zero, it equals the negative sum in absolute value.
        /// </summary>
        public decimal Omslutn { get; set; }
    }

    /// <summary>Kontering (rad) på en verifikation. Datum är satt när huvudboksdatum avviker.</summary>
    public class KONTER
    {
        public int Rekar { get; set; }
        public int Serie { get; set; }
        public int Vernr { get; set; }
        /// <summary>
        /// Radnr runs from 1 within one verification; a verification's lines are found by Rekar,
        /// Serie and Vernr together.
        /// </summary>
        [Key]
        public int Radnr { get; set; }
        /// <summary>
        /// Holds the internal account id, not the account number as presented to the client.
        /// </summary>
        public string Kontonr { get; set; }
        public string Kstnr { get; set; }
        public string Projnr { get; set; }
        /// <summary>
        /// When written by Create, the Belopp values of one verification's lines sum to zero.
        /// </summary>
        public decimal Belopp { get; set; }
        public string Valutakod { get; set; }
        public decimal? Vbelopp { get; set; }
        public decimal? Kurs { get; set; }
        /// <summary>
        /// Create copies the line's LedgerDate into it unchanged.
        /// </summary>
        public DateTime? Datum { get; set; }
        public string Text { get; set; }
    }

    /// <summary>Leverantörsfaktura; Anknr är verifikationens Vernr.</summary>
    public class LEVFAKT
    {
        public int Rekar { get; set; }
        public int Serie { get; set; }
        /// <summary>
        /// Anknr equals the Vernr of the verification it was booked with; Read pairs the invoice
        /// with its VER record this way, and PaymentInfoCRUD finds it by this number.
        /// </summary>
        [Key]
        public int Anknr { get; set; }
        public string Levnr { get; set; }
        public string Faktnr { get; set; }
        public string OCRnr { get; set; }
        public decimal Faktbel { get; set; }
        public string Valutakod { get; set; }
        public decimal? Vfaktbel { get; set; }
        public DateTime? ModNetdat { get; set; }
        public bool? ModAttest { get; set; }
        public string ModAttsign { get; set; }
        public string Fangstref { get; set; }
        /// <summary>
        /// Create starts Skuldsaldo equal to Faktbel, with Reglerad false and Senkondat the
        /// verification date.
        /// </summary>
        public decimal Skuldsaldo { get; set; }
        public bool Reglerad { get; set; }
        public DateTime Senkondat { get; set; }
    }

    /// <summary>Kundfaktura (huvud) med summor.</summary>
    public class KUNDFAKT
    {
        public int Rekar { get; set; }
        /// <summary>
        /// InvoiceCRUD assigns Fakturanr as one more than the highest number already stored, or 1
        /// in an empty table.
        /// </summary>
        [Key]
        public int Fakturanr { get; set; }
        public string Kundnr { get; set; }
        public Invoice.InvoiceType Typ { get; set; }
        public DateTime? Fakturadatum { get; set; }
        public string Leveranssatt { get; set; }
        public string Leveransvillkor { get; set; }
        public DateTime? Leveransdatum { get; set; }
        public string Foljesedelnr { get; set; }
        public DateTime? Orderdatum { get; set; }
        public DateTime? Forfallodatum { get; set; }
        public int? Kredittid { get; set; }
        public string VarReferens { get; set; }
        public string VartOrdernr { get; set; }
        public string ErReferens { get; set; }
        public string ErtOrdernr { get; set; }
        /// <summary>
        /// These totals are copied unchanged from the Totals of a KundfaktSummering built with 25,
        /// 12 and 6 percent.
        /// </summary>
        public decimal SumExMoms { get; set; }
        public decimal Momsunderlag0 { get; set; }
        public decimal Momsunderlag1 { get; set; }
        public decimal Momsunderlag2 { get; set; }
        public decimal Momsunderlag3 { get; set; }
        public decimal Momsbel1 { get; set; }
        public decimal Momsbel2 { get; set; }
        public decimal Momsbel3 { get; set; }
        public decimal Momsbel { get; set; }
        public decimal Avrundning { get; set; }
        public decimal Faktbel { get; set; }
    }

    /// <summary>Rad på en kundfaktura.</summary>
    public class DRAD
    {
        public int Rekar { get; set; }
        /// <summary>
        /// Key sits on Fakturanr here too, so several DRAD rows share it and Radnr, numbered from
        /// 1, tells them apart.
        /// </summary>
        [Key]
        public int Fakturanr { get; set; }
        public int Radnr { get; set; }
        public DRADTYP Radtyp { get; set; }
        /// <summary>
        /// The VAT rate as an SD_MOMSSATS value, copied from the invoice row.
        /// </summary>
        public SD_MOMSSATS Momssats { get; set; }
        public string Artnr { get; set; }
        public string Benamning { get; set; }
        public decimal? Antal { get; set; }
        public string Enhet { get; set; }
        public decimal? Apris { get; set; }
        public decimal? Rabatt { get; set; }
        public decimal? Radbelopp { get; set; }
        public string Kontonr { get; set; }
    }
}
