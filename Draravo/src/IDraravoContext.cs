/*
 * Holds the selected company and fiscal year that the CRUD classes take their database paths and
 * year ids from, plus month locks and the mapping between presented and internal account numbers.
 */
using System;
using System.Collections.Generic;
using Draravo.CommonTypes;

namespace Draravo
{
    /// <summary>
    /// Valt företag och räkenskapsår, med kontoöversättningen och månadslåsen för det primära året.
    /// </summary>
    public interface IDraravoContext
    {
        Company Company { get; }
        string DataDirectory { get; }
        IEnumerable<FiscalYear> FiscalYears { get; }
        FiscalYear PrimaryFiscalYear { get; }

        void SelectCompany(string companyId);
        void SelectFiscalYear(DateTime date);
        void SelectLastOpenFiscalYear();
        FiscalYear FindFiscalYearFromDate(DateTime date);
        FiscalYear FindFiscalYearFromId(string fiscalYear);
        /// <summary>
        /// Callers in JournalEntryCRUD treat a null result as an unlocked month.
        /// </summary>
        Lock GetLock(DateTime date);
        Lock GetLock(Manad month);
        string TranslateInternalAccountToPresentation(string internalId);
        string TranslatePresentationAccountToInternal(string presentationId);
    }
}
