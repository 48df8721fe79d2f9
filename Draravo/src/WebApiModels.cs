namespace Draravo
{
  using Draravo.CommonTypes;
  using FendafenDatabase;
  using FendafenInterface;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Diagnostics;
  using System.Runtime.Serialization;

  #region Leverantörsfaktura

  /// <summary>
  /// Data representation of a payment info
  /// </summary>
  [DataContract(Name = "PaymentInfo", Namespace = Namespaces.API)]
  [DebuggerDisplay("{Journal}:{Id}")]
  public class PaymentInfo : DraravoObject
  {
    /// <summary>
    /// Journal
    /// </summary>
    [DataMember(Order = 1), Display(Name = "Verifikationsserie"),
   StringLength(4),
   Required(ErrorMessage = "Verifikationsserie måste anges"),
   RegularExpression(@"[A-Za-zåäöÅÄÖ0-9]+", ErrorMessage = "Felaktig verifikationsserie")]
    public string Journal { get; set; }

    /// <summary>
    /// The voucher number and the arrival number.
    /// </summary>
    [DataMember(Order = 2), Display(Name = "Verifikationsnummer/ankomstnummer")]
    public int Id { get; set; }

    /// <summary>
    /// The total amount of the invoice. 
    /// </summary>
    [DataMember(Order = 3), Display(Name = "Fakturabelopp")]
    public decimal InvoiceTotal { get; set; }

    /// <summary>
    /// The unpaid amount of the invoice.
    /// </summary>
    [DataMember(Order = 4), Display(Name = "Fakturans skuldsaldo")]
    public decimal InvoiceBalance { get; set; }

    /// <summary>
    /// Fullt reglerad
    /// </summary>
    [DataMember(Order = 5), Display(Name = "Fullt reglerad")]
    public bool PayedInFull { get; set; }

    /// <summary>
    /// The date of the latest transaction that really made changes to the invoice,
    /// not like for instance bonus adjustments or other transaction that could be 
    /// cancelled by the company during the accounting process.
    /// </summary>
    [DataMember(Order = 6), Display(Name = "Senaste konteringsdatum")]
    public DateTime LatestTransactionDate { get; set; }

    /// <summary>
    /// Parameterless constructor with no context, for deserialization.
    /// </summary>
    public PaymentInfo() : base(null) { }
    public PaymentInfo(LEVFAKT levfakt, IDraravoContext context) : base(context)
    {
      // Only supplier invoices in series 5101 can be mapped, since Journal is always set to "LA"
      // here; any other series throws before any property is assigned.
      if (levfakt.Serie != 5101)
      {
        throw new EvveVia.BusinessLogicException("Verifikationens/leverantörsfakturans serie måste vara 'LA' (5101).");
      }
      Journal = "LA";
      Id = levfakt.Anknr;
      InvoiceTotal = levfakt.Faktbel;
      InvoiceBalance = levfakt.Skuldsaldo;
      PayedInFull = levfakt.Reglerad;
      LatestTransactionDate = levfakt.Senkondat;
    }
  }

  #endregion Leverantörsfaktura

  #region Kundfaktura

  /// <summary>
  /// Data representation of the totals of an invoice.
  /// </summary>
  [Serializable]
  [DebuggerDisplay("{Id}")]
  [DataContract(Name = "InvoiceTotals", Namespace = Namespaces.API)]
  public class InvoiceTotals
  {
    public InvoiceTotals() { }
    #region TAXES

    /// <summary>Gets or sets the 'MOMS - sats 1' value (Moms sats 1).</summary>
    [DataMember(Order = 1)]
    public decimal Momssats1 { get; set; }

    /// <summary>Gets or sets the 'MOMS - sats 2' value (Moms sats 2).</summary>
    [DataMember(Order = 1)]
    public decimal Momssats2 { get; set; }

    /// <summary>Gets or sets the 'MOMS - sats 3' value (Moms sats 3).</summary>
    [DataMember(Order = 2)]
    public decimal Momssats3 { get; set; }

    #endregion TAXES

    #region MISC

    /// <summary>Gets or sets the 'SUMMA EXKL MOMS' value (Summa exkl moms).</summary>
    [DataMember(Order = 3)]
    public decimal SumExMoms { get; set; } = 0m;

    /// <summary>Gets or sets an indicator of whether or not any row has a discount.</summary>
    [DataMember(Order = 4)]
    public bool RabattFinns { get; set; }

    /// <summary>Gets or an indicator of whether or not ARTIKELNUMMER should be hidden.</summary>
    [DataMember(Order = 5)]
    public bool OsynlArtnr { get; set; }

    #endregion MISC

    #region TAXUNDERLAG

    /// <summary>Gets or sets the 'TAXUNDERLAG Moms nr 1' value.</summary>
    [DataMember(Order = 6)]
    public decimal Momsunderlag0 { get; set; } = 0m;

    /// <summary>Gets or sets the 'TAXUNDERLAG Moms nr 2' value.</summary>
    [DataMember(Order = 7)]
    public decimal Momsunderlag1 { get; set; } = 0m;

    /// <summary>Gets or sets the 'TAXUNDERLAG Moms nr 3' value.</summary>
    [DataMember(Order = 8)]
    public decimal Momsunderlag2 { get; set; } = 0m;

    /// <summary>Gets or sets the 'TAXUNDERLAG Moms nr 4' value.</summary>
    [DataMember(Order = 9)]
    public decimal Momsunderlag3 { get; set; } = 0m;

    #endregion TAXUNDERLAG

    #region TOTALS

    /// <summary>Gets or sets the 'FAKTURABELOPP' value (Faktura belopp).</summary>
    [DataMember(Order = 10)]
    public decimal FaktBel { get; set; } = 0m;

    /// <summary>Gets or sets the 'AVRUNDNING' value (Rundning).</summary>
    [DataMember(Order = 11)]
    public decimal Avrundning { get; set; } = 0m;

    /// <summary>Gets or sets the 'MOMS belopp' value (Moms).</summary>
    [DataMember(Order = 12)]
    public decimal Momsbel { get; set; } = 0m;

    /// <summary>Gets or sets the 'MOMS belopp nr 1' value (Moms belopp nr 1).</summary>
    [DataMember(Order = 13)]
    public decimal Momsbel1 { get; set; } = 0m;

    /// <summary>Gets or sets the 'MOMS belopp nr 2' value (Moms belopp nr 2).</summary>
    [DataMember(Order = 14)]
    public decimal Momsbel2 { get; set; } = 0m;

    /// <summary>Gets or sets the 'MOMS belopp nr 3' value (Moms belopp nr 3).</summary>
    [DataMember(Order = 15)]
    public decimal Momsbel3 { get; set; } = 0m;

    #endregion TOTALS

    #region SUMMARY INFO

    [DataMember(Order = 16)]
    public bool OredMomsFinns { get; set; }

    [DataMember(Order = 17)]
    public bool Red1MomsFinns { get; set; }

    [DataMember(Order = 18)]
    public bool Red2MomsFinns { get; set; }

    [DataMember(Order = 19)]
    public bool MomsfriFinns { get; set; }

    [DataMember(Order = 20)]
    public bool SammaMoms { get; set; }

    #endregion SUMMARY INFO
  }

  public class KundfaktSummering
  {
    public InvoiceTotals Totals { get; set; } = new InvoiceTotals();

    public KundfaktSummering() { }

    /// <summary>
    /// Rates are percentages and map to the bases in order: rate 1 to Momsunderlag1, rate 2 to
    /// Momsunderlag2, rate 3 to Momsunderlag3; Momsunderlag0 has no rate.
    /// </summary>
    public KundfaktSummering(decimal momssats1, decimal momssats2, decimal momssats3)
    {
      Totals.Momssats1 = momssats1;
      Totals.Momssats2 = momssats2;
      Totals.Momssats3 = momssats3;
    }

    /// <summary>
    /// Adds to the current Totals rather than resetting them, so calling this twice on the same
    /// instance counts the rows twice. Rates must be set before the call; they are read as
    /// percentages, for example 25 for 25 %.
    /// </summary>
    public void Summera(List<InvoiceDetail> rows, bool ingenMoms = false)
    {
      foreach (var row in rows)
      {
        // Rows with quantity and unit price get their subtotal recomputed here, which overwrites
        // any subtotal already on the row; other rows keep their given subtotal.
        if (row.HarAntalOchApris)
        {
          if (row.Discount.HasValue && row.Discount.Value != 0)
          {
            Totals.RabattFinns = true;
          }
          row.ItemSubtotal = row.CalculatedSubtotal;
        }
        // Rows without a subtotal, such as text rows, add nothing to the sums and do not touch the
        // VAT flags.
        if (row.ItemSubtotal.HasValue)
        {
          Totals.SumExMoms += row.ItemSubtotal.Value;

          // Each row adds to exactly one VAT base, so the four bases together equal SumExMoms
          // until the VAT-free case below reassigns them. An unknown rate code stops the whole
          // summation with an exception, leaving Totals partly accumulated.
          switch (row.Momssats)
          {
            case SD_MOMSSATS.MOMSFRI:
              Totals.Momsunderlag0 += row.ItemSubtotal.Value;
              Totals.MomsfriFinns = true;
              break;
            case SD_MOMSSATS.OREDUCERAD:
              Totals.Momsunderlag1 += row.ItemSubtotal.Value;
              Totals.OredMomsFinns = true;
              break;
            case SD_MOMSSATS.REDUCERAD_1:
              Totals.Momsunderlag2 += row.ItemSubtotal.Value;
              Totals.Red1MomsFinns = true;
              break;
            case SD_MOMSSATS.REDUCERAD_2:
              Totals.Momsunderlag3 += row.ItemSubtotal.Value;
              Totals.Red2MomsFinns = true;
              break;
            default:
              throw new EvveVia.BusinessLogicException("Ogiltig momskod.");
          }
          Totals.OsynlArtnr = false;
        }
      }

      // True when at most one VAT category occurs among the rows, or when the invoice is VAT-free
      // as a whole; zero categories (no priced rows) also counts as true.
      Totals.SammaMoms = (Totals.OredMomsFinns ? 1 : 0) +
                         (Totals.Red1MomsFinns ? 1 : 0) +
                         (Totals.Red2MomsFinns ? 1 : 0) +
                         (Totals.MomsfriFinns ? 1 : 0) <= 1 || ingenMoms;
      // A VAT-free invoice puts the whole net sum in the VAT-exempt base and zeroes every other
      // base and VAT amount, whatever rates the rows carried.
      if (ingenMoms)
      {
        Totals.Momsunderlag0 = Totals.SumExMoms;
        Totals.Momsunderlag1 = Decimal.Zero;
        Totals.Momsunderlag2 = Decimal.Zero;
        Totals.Momsunderlag3 = Decimal.Zero;
        Totals.Momsbel1 = Decimal.Zero;
        Totals.Momsbel2 = Decimal.Zero;
        Totals.Momsbel3 = Decimal.Zero;
        Totals.Momsbel = Decimal.Zero;
      }
      else
      {
        // VAT is computed per rate from its base and rounded to two decimals, midpoint away from
        // zero, before the amounts are added. Example: base 1000.05 at rate 25 gives 250.0125,
        // which becomes 250.01.
        Totals.Momsbel1 = Math.Round(Totals.Momsunderlag1 * Totals.Momssats1 / 100, 2, MidpointRounding.AwayFromZero);
        Totals.Momsbel2 = Math.Round(Totals.Momsunderlag2 * Totals.Momssats2 / 100, 2, MidpointRounding.AwayFromZero);
        Totals.Momsbel3 = Math.Round(Totals.Momsunderlag3 * Totals.Momssats3 / 100, 2, MidpointRounding.AwayFromZero);
        Totals.Momsbel = Totals.Momsbel1 + Totals.Momsbel2 + Totals.Momsbel3;
      }

      Totals.FaktBel = Totals.SumExMoms + Totals.Momsbel;
      bool neg = false;
      if (Totals.FaktBel < Decimal.Zero)
      {
        neg = true;
        Totals.FaktBel = -Totals.FaktBel;
      }

      // The fraction is taken from the absolute amount, so rounding is symmetric for credit
      // invoices; the sign is restored after rounding. Example: 123.45 gives rest 0.45, Avrundning
      // -0.45 and FaktBel 123.
      decimal rest = Totals.FaktBel - Math.Truncate(Totals.FaktBel);
      // A fraction of exactly 0.50 rounds up. Example: 123.50 gives Avrundning 0.50 and FaktBel
      // 124, so FaktBel always equals the unrounded total plus Avrundning.
      if (rest >= 0.50m)
      {
        Totals.Avrundning = 1 - rest;
        Totals.FaktBel = Math.Truncate(Totals.FaktBel) + 1;
      }
      else
      {
        Totals.Avrundning = -rest;
        Totals.FaktBel = Math.Truncate(Totals.FaktBel);
      }
      // Both the total and the rounding are negated, so for a credit invoice they keep the same
      // relation. Example: -123.60 is rounded as 123.60 to 124 with Avrundning 0.40, then becomes
      // -124 and -0.40.
      if (neg)
      {
        Totals.FaktBel = -Totals.FaktBel;
        Totals.Avrundning = -Totals.Avrundning;
      }
    }

    /// <summary>
    /// Passes when the value already has at most antalDec decimals or is null. Example: 12.345 with
    /// two decimals rounds to 12.35, differs from itself and throws.
    /// </summary>
    public static void CheckMaxDecimals(decimal? x, int antalDec, string message)
    {
      if (x.HasValue && Math.Round(x.Value, antalDec, MidpointRounding.AwayFromZero) != x.Value)
      {
        throw new EvveVia.ValidationException(message);
      }
    }

    /// <summary>
    /// Null passes; the limits are inclusive, so 999999499.49 is accepted and 999999499.50 throws.
    /// </summary>
    public static void CheckMinMax(decimal? x, string message)
    {
      if (x.HasValue && (x < -999999499.49m || x > 999999499.49m))
      {
        throw new EvveVia.ValidationException(message);
      }
    }

    /// <summary>
    /// Meant to run after Summera; both the net sum and the rounded total must be non-zero, then
    /// every amount must have at most two decimals and lie inside the range of CheckMinMax.
    /// </summary>
    public void Validate()
    {
      if (Totals.SumExMoms == Decimal.Zero)
      {
        throw new EvveVia.ValidationException("Fakturans summa ex moms får inte vara noll.");
      }
      if (Totals.FaktBel == Decimal.Zero)
      {
        throw new EvveVia.ValidationException("Fakturans summa inkl moms får inte vara noll.");
      }

      CheckMaxDecimals(Totals.Momssats1, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momssats2, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momssats3, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.SumExMoms, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.FaktBel, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Avrundning, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsbel, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsunderlag0, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsunderlag1, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsunderlag2, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsunderlag3, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsbel1, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsbel2, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsbel3, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMaxDecimals(Totals.Momsunderlag3, 2, "Ogiltigt antal decimaler i XXX.");
      CheckMinMax(Totals.Momssats1, "För stort tal i Momssats1.");
      CheckMinMax(Totals.Momssats2, "För stort tal i Momssats2.");
      CheckMinMax(Totals.Momssats3, "För stort tal i Momssats3.");
      CheckMinMax(Totals.SumExMoms, "För stort tal i SumExMoms.");
      CheckMinMax(Totals.FaktBel, "För stort tal i FaktBel.");
      CheckMinMax(Totals.Avrundning, "För stort tal i Avrundning.");
      CheckMinMax(Totals.Momsbel, "För stort tal i Momsbel.");
      CheckMinMax(Totals.Momsunderlag0, "För stort tal i Momsunderlag0.");
      CheckMinMax(Totals.Momsunderlag1, "För stort tal i Momsunderlag1.");
      CheckMinMax(Totals.Momsunderlag2, "För stort tal i XXX.");
      CheckMinMax(Totals.Momsunderlag3, "För stort tal i Momsunderlag2.");
      CheckMinMax(Totals.Momsbel1, "För stort tal i Momsbel1.");
      CheckMinMax(Totals.Momsbel2, "För stort tal i Momsbel2.");
      CheckMinMax(Totals.Momsbel3, "För stort tal i Momsbel3.");
      CheckMinMax(Totals.Momsunderlag3, "För stort tal i Momsunderlag3.");
    }

  }

  #endregion Kundfaktura
}
