/*
 * Tracks which company and fiscal year are selected under a data directory, and answers lock and
 * account-number lookups for that selection. SelectCompany or SetCompany must come first, because
 * they set CompanyDataDirectory. Next, a SelectFiscalYear overload or SelectLastOpenFiscalYear
 * rebuilds the fiscal year list from the REKAR table and picks the primary year. Locks and account
 * translations are read from the primary year's database path on first use and then cached;
 * selecting another year does not clear them.
 */
using Draravo.CommonTypes;
using EvveVia;
using FendafenDatabase;
using FendafenInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Draravo
{
  public class DraravoContext : IDisposable, IDraravoContext
  {
    private Company _company;
    private List<FiscalYear> _fiscalYears;
    private FiscalYear _primaryFiscalYear;
    /// <summary>
    /// Filled together with the reverse map by LoadAccounts; null means the accounts have not been
    /// loaded yet.
    /// </summary>
    private Dictionary<string, string> _accountTranslations;
    private Dictionary<string, string> _accountReverseTranslations;
    /// <summary>
    /// Keyed by the month's ToInt value; null until AllLocks first runs.
    /// </summary>
    private SortedDictionary<int, Lock> _allLocks;

    public DraravoContext(string path)
    {
      DataDirectory = path;
      _fiscalYears = new List<FiscalYear>();
    }

    public void SelectCompany(string companyId)
    {
      // The query is deferred, so Count and First each enumerate the table again.
      var companies = new LazyLoadedTable<FORETAG>(DataDirectory).Where(f => string.Equals(f.Kortnamn, companyId, StringComparison.CurrentCultureIgnoreCase));
      // No match and several matching short names both throw, so only a unique match is selected.
      if (companies.Count() != 1)
      {
        throw new ItemNotFoundException("Företaget finns inte.");
      }
      _company = new Company(companies.First(), this);
      // Uses companyId exactly as passed, not the stored short name's casing.
      CompanyDataDirectory = Path.Combine(DataDirectory, companyId);
    }

    public void SelectFiscalYear(DateTime date)
    {
      LoadYears(date);
    }

    public void SelectFiscalYear(string fiscalYear)
    {
      LoadYears(fiscalYear);
    }

    public void SetCompany(Company company, DateTime date)
    {
      _company = company;
      CompanyDataDirectory = Path.Combine(DataDirectory, _company.Id);
      LoadYears(date);
    }

    public SortedDictionary<int, Lock> AllLocks()
    {
      if (_allLocks != null)
      {
        return _allLocks;
      }
      _allLocks = new SortedDictionary<int, Lock>();

      var inif = new INIFileParser.IniFile(Path.Combine(PrimaryFiscalYear.DatabasePath, "FORETAG.INI"));

      foreach (var s in inif.Sections)
      {
        // Only sections whose name starts with "REDPER " become locks.
        if (s.Name.IndexOf("REDPER ") == 0)
        {
          var l = new Lock(s);
          // Add throws if two sections give the same month key.
          _allLocks.Add(l.Month.ToInt(), l);
        }
      }
      return _allLocks;
    }

    public Lock GetLock(Manad month)
    {
      if (AllLocks().TryGetValue(month.ToInt(), out var l))
      {
        return l;
      }

      // A month with no lock section yields null, not an exception.
      return null;
    }

    public Lock GetLock(DateTime date)
    {
      var manad = new Manad(date);
      return GetLock(manad);
    }

    private void LoadYears()
    {
      _fiscalYears.Clear();
      FiscalYear last = null;
      var ftable = new LazyLoadedTable<REKAR>(CompanyDataDirectory);
      foreach (var rekar in ftable)
      {
        // Runs only for the first REKAR row; from then on, last always holds the previous year.
        if (last == null)
        {
          // If the first row records a previous year, an extra FiscalYear is prepended. It is
          // built from Foreg_ar and the month before the first row's start month, so the first
          // real year has a predecessor.
          if (rekar.Foreg_ar.HasValue && rekar.Foreg_ar.Value != 0)
          {
            var startManad = new Manad(rekar.Start_man);
            startManad = startManad.Foregaende;
            last = new FiscalYear(CompanyDataDirectory, new Manad(rekar.Foreg_ar.Value), startManad, this);
            _fiscalYears.Add(last);
          }
        }
        // Each year is linked to the one built before it, in table order.
        var fiscalYear = new FiscalYear(CompanyDataDirectory, rekar, last, this);
        _fiscalYears.Add(fiscalYear);
        last = fiscalYear;
      }
    }

    private void LoadYears(DateTime date)
    {
      LoadYears();
      _primaryFiscalYear = FindFiscalYearFromDate(date);
    }

    private void LoadYears(string fiscalYear)
    {
      LoadYears();
      _primaryFiscalYear = FindFiscalYearFromId(fiscalYear);
    }

    public void SelectLastOpenFiscalYear()
    {
      LoadYears();
      FiscalYear last = null;
      // Scans every year, so the last open year in list order wins, not the first.
      foreach (var fiscalYear in _fiscalYears)
      {
        if (!fiscalYear.Closed)
        {
          last = fiscalYear;
        }
      }
      if (last != null)
      {
        _primaryFiscalYear = last;
        return;
      }
      throw new ItemNotFoundException("Fiscal year not found.");
    }

    public FiscalYear FindFiscalYearFromDate(DateTime date)
    {
      foreach (var fiscalYear in _fiscalYears)
      {
        // Both bounds are inclusive, and the first matching year in list order is returned.
        if (date >= fiscalYear.Start && date <= fiscalYear.End)
        {
          return fiscalYear;
        }
      }
      throw new ItemNotFoundException("Fiscal year not found.");
    }

    public FiscalYear FindFiscalYearFromId(string fiscalYear)
    {
      foreach (var fy in _fiscalYears)
      {
        if (fiscalYear == fy.Id)
        {
          return fy;
        }
      }
      throw new ItemNotFoundException("Fiscal year not found.");
    }

    private void LoadAccounts()
    {
      if (_accountTranslations != null)
      {
        return;
      }
      using (var cs = new SnapshotTable<KONTO>(PrimaryFiscalYear.DatabasePath))
      {
        _accountTranslations = new Dictionary<string, string>();
        _accountReverseTranslations = new Dictionary<string, string>();

        foreach (var k in cs)
        {
          // Add throws on a duplicate number on either side, since both maps must stay one-to-one.
          _accountTranslations.Add(k.Kontonr1, k.Kontonr2);
          _accountReverseTranslations.Add(k.Kontonr2, k.Kontonr1);
        }
      }
    }

    public string TranslateInternalAccountToPresentation(string internalId)
    {
      if (internalId == null)
      {
        return null;
      }
      if (internalId == "")
      {
        return internalId;
      }

      // Translation applies only when the primary year reports IsSecondOpen; otherwise ids pass
      // through unchanged.
      if (PrimaryFiscalYear.IsSecondOpen)
      {
        LoadAccounts();

        // NOTE: We must be able to use the internal format for some of the sections e.g the summary.
        if (_accountTranslations.ContainsKey(internalId))
        {
          return _accountTranslations[internalId];
        }

        // Ids missing from the map are returned unchanged.
        return internalId;
      }

      return internalId;
    }

    public string TranslatePresentationAccountToInternal(string presentationId)
    {
      if (presentationId == null)
      {
        return null;
      }
      if (presentationId == "")
      {
        return presentationId;
      }

      if (PrimaryFiscalYear.IsSecondOpen)
      {
        LoadAccounts();
        if (!_accountReverseTranslations.ContainsKey(presentationId))
        {
          // Unlike the forward direction, an unknown presentation id yields null instead of
          // passing through.
          return null;
        }
        return _accountReverseTranslations[presentationId];
      }
      return presentationId;
    }

    public Company Company => _company;
    public string CompanyDataDirectory { get; private set; }
    public string DataDirectory { get; private set; }
    public IEnumerable<FiscalYear> FiscalYears => _fiscalYears;
    public FiscalYear PrimaryFiscalYear => _primaryFiscalYear;

    private bool disposedValue;

    /// <summary>
    /// Only records that disposal happened; no resources are released here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }
  }
}
