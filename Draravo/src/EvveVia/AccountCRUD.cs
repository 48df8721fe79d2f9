/*
 * Reads the account register of the primary fiscal year into Account objects, and builds or
 * removes budget records for an account while counting each one. Public reads go through
 * CheckCompanyAndFiscalYear, so a company and a primary fiscal year must be selected. Each read
 * opens a KONTO table at that year's database path for the length of one call. The budget helpers
 * work on a BUDGET table that the caller supplies.
 */
using Draravo;
using Draravo.CommonTypes;
using FendafenDatabase;
using FendafenInterface;
using System;
using System.Collections.Generic;

namespace EvveVia
{
    public class AccountCRUD : BaseCRUD
    {
        /// <summary>
        /// Grows by one for each deleted budget record and is never reset, so it totals across all
        /// calls on this instance.
        /// </summary>
        public int DeletedBudgetRecords { get; private set; }

        public int AddedBudgetRecords { get; private set; }

        /// <summary>
        /// The context is stored here because the base constructor only keeps the table factory;
        /// both counters start at zero.
        /// </summary>
        public AccountCRUD(ITableFactory tableFactory, IDraravoContext context) : base(tableFactory)
        {
            _context = context;

            DeletedBudgetRecords = 0;
            AddedBudgetRecords = 0;
        }

        public Draravo.Accounts RetrieveAll()
        {
            CheckCompanyAndFiscalYear();

            // Records are keyed by account Id, so the result comes out sorted by Id with the
            // default string comparer. A repeated Id makes Add throw ArgumentException.
            SortedList<string, Account> items = new SortedList<string, Account>();
            using (var dbKonto = _tableFactory.CreateInstance<KONTO>(_context.PrimaryFiscalYear.DatabasePath))
            {
                dbKonto.LoadImage();

                dbKonto.SettCursor(TA_POSITION.FIRST);
                // Reading stops at the first status other than OK, so an empty table gives an
                // empty Accounts.
                while (dbKonto.LesPost(TA_RIKTNING.FÖRLÄNGS) == TA_STATUS.OK)
                {
                    Account nyttKonto = new Account(dbKonto.Current, _context);
                    items.Add(nyttKonto.Id, nyttKonto);
                }

                dbKonto.ReleaseImage();
            }

            Accounts result = new Accounts();
            foreach (var item in items.Values)
                result.Add(item);

            return result;
        }

        public Account RetrieveItem(string id)
        {
            CheckCompanyAndFiscalYear();

            using (var dbKonto = _tableFactory.CreateInstance<KONTO>(_context.PrimaryFiscalYear.DatabasePath))
            {
                dbKonto.Autolas();
                // Find needs an exact key match, and any status other than OK, not only a missing
                // key, is reported as ItemNotFoundException.
                if (dbKonto.Find(id, TA_SOKVILLK.EXAKTLIKA) != TA_STATUS.OK)
                {
                    throw new ItemNotFoundException(string.Format("Konto \"{0}\" kan inte hämtas eftersom det inte finns.", id));
                }

                return new Account(dbKonto.Current, _context);
            }
        }

        /// <summary>
        /// Skapa en post i Budgetregistret för det angivna kontot och den första (och eventuellt andra) öppna perioden i det aktiva
        /// räkenskapsåret.
        /// </summary>
        /// <param name="item">kontot för vilket budgetposterna ska skapas.</param>
        private void AddBudgetRecords(Account item, IWritingTable<BUDGET> budget)
        {
            // A record is always added for the start of the primary year, plus one more for either
            // the previous or the next year, so each call adds exactly two records.
            AddBudgetRecord(item, budget, _context.PrimaryFiscalYear.Start);

            if (_context.PrimaryFiscalYear.IsSecondOpen)
            {
                // För andra öppna rörelseåret läggs en budgetpost till för dess första period.
                AddBudgetRecord(item, budget, _context.PrimaryFiscalYear.PreviousYear.Start);
            }
            else
            {
                // Annars läggs en budgetpost till för nästa rörelseårs första period.
                AddBudgetRecord(item, budget, _context.PrimaryFiscalYear.NextYear.Start);
            }
        }

        /// <summary>
        /// Skapa en post i Budgetregistret för den angivna perioden i det aktiva
        /// räkenskapsåret.
        /// </summary>
        /// <param name="item">kontot för vilket budgetpostne ska skapas.</param>
        /// <param name="startDate">datumet som anger i vilken räkenskapsperiod budgetposten ska skapas.</param>
        private void AddBudgetRecord(Account item, IWritingTable<BUDGET> budget, DateTime startDate)
        {
            var manad = new Manad(startDate);
            budget.SetNewCurrentRecord();

            BUDGET b = budget.Current;
            b.Rekar = manad.ToInt();
            // Both account-number fields get the same Id, so the record covers a single account;
            // the remaining fields get fixed values.
            b.Kontonr1 = item.Id;
            b.Kontonr2 = item.Id;
            b.Budgetnr = 1;
            b.Dim = 0;
            b.Spec = null;
            b.Budget = null;
            b.B1 = null;
            b.B2 = null;
            b.B3 = null;
            b.B4 = null;
            b.B5 = null;
            b.B6 = null;
            b.B7 = null;
            b.B8 = null;
            b.B9 = null;
            b.B10 = null;
            b.B11 = null;
            b.B12 = null;
            b.B13 = null;
            b.B14 = null;
            b.B15 = null;
            b.B16 = null;
            b.B17 = null;
            b.B18 = null;
            b.Fordeln = 1;
            // NyPostFelkoll stores the filled record, and AddedBudgetRecords is raised only after
            // it returns, so a call that throws is not counted.
            budget.NyPostFelkoll();

            AddedBudgetRecords++;
        }

        /// <summary>
        /// Copies the Account's values onto the KONTO record, including both account-number fields,
        /// which receive the same Id.
        /// </summary>
        private static void TransferNonKeyFields(KONTO k, Account item)
        {
            k.Kontonr1 = item.Id;
            k.Kontonr2 = item.Id;
            k.Namn = item.Name;
            k.Typ = item.Type;
            k.Enhet = item.Unit;
            k.NK = item.NormalTransaction;
            k.Momsrad = item.VATCode;
            k.REkoll = item.CostUnitCheck;
            k.AutoKst = item.AutoCostUnit;
            k.Forteckn = item.ControlAccount;
            k.Motkonto = item.ClosingAccount;
            k.Ikonto1 = item.InterimAccount1;
            k.Ikonto2 = item.InterimAccount2;
            k.Vilbort = item.Vilbort;
            k.AutoProj = item.AutoProject;
            k.Momskoll = item.ProjectCheck;
            k.Kvantkoll = item.QuantityCheck;
            k.Kdec = item.Kdec;
            k.Enhet = item.Unit;
            k.Vgrupp = item.StockItemGroup;
            k.Normsaldo = item.NormalBalance;
            k.NKkont = item.CheckNormalTransaction;
            k.Kontonr0 = item.Kontonr0;
            k.AvdragFoU = item.RandDDeductible;
            k.Sjuklon = item.Sickleave;
        }

        /// <summary>
        /// Ta bort alla budgetposter för det angivna kontot i det öppna rörelseåret. 
        /// </summary>
        private void DeleteBudgetRecords(IWritingTable<BUDGET> budget, string kontonrI)
        {
            // Positionera markören innan den första posten.
            budget.SettCursor(TA_POSITION.FIRST);
            // Status of the first forward read; an empty table ends the scan at once.
            TA_STATUS ss = budget.LesPost(TA_RIKTNING.FÖRLÄNGS);
            while (ss == TA_STATUS.OK)
            {
                // Only Kontonr1 is compared, using exact, case-sensitive string equality.
                if (budget.Current.Kontonr1 == kontonrI)
                {
                    // No new read follows a deletion: the loop continues with the status from
                    // TaBortFelkoll and examines Current as the deletion left it.
                    ss = budget.TaBortFelkoll();
                    DeletedBudgetRecords++;
                }
                else
                    ss = budget.LesPost(TA_RIKTNING.FÖRLÄNGS);

            }
        }
    }
}
