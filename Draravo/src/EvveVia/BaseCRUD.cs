using FendafenInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Draravo;

namespace EvveVia
{
    /// <summary>
    /// Base for the table CRUD classes: holds the table factory and the context. Subclasses set
    /// _context themselves.
    /// </summary>
    public class BaseCRUD
    {
        /// <summary>
        /// Den kontext som styr hur metoderna i den här klassen arbetar.
        /// </summary>
        protected IDraravoContext _context;
        
        /// <summary>
        /// Den factory som fabrikerar tabellobjekt i denna CRUD-struktur.
        /// </summary>
        public ITableFactory _tableFactory;

        public BaseCRUD(ITableFactory tableFactory)
        {
            _tableFactory = tableFactory;
        }

        /// <summary>
        /// Kontrollera att detta system är helt initierat så att ett företag och ett räkenskapsår är valt.
        /// Annars kastas undantaget BusinessLogicException.
        /// </summary>
        protected void CheckCompanyAndFiscalYear()
        {
            // Company is checked before the fiscal year, so when both are missing the company
            // error is reported.
            if(_context.Company == null)
            {
                throw new BusinessLogicException("Företag är inte valt.");
            }
            if (_context.PrimaryFiscalYear == null)
            {
                throw new BusinessLogicException("Räkenskapsår är inte valt.");
            }
        }

        /// <summary>
        /// Läser alla poster i tabellen, framåt från den första.
        /// </summary>
        protected List<TRecord> ReadRecords<TRecord>(string dir) where TRecord : class, new()
        {
            var records = new List<TRecord>();
            using (var table = _tableFactory.CreateInstance<TRecord>(dir))
            {
                table.LoadImage();
                table.SettCursor(TA_POSITION.FIRST);
                while (table.LesPost(TA_RIKTNING.FÖRLÄNGS) == TA_STATUS.OK)
                {
                    records.Add(table.Current);
                }
                table.ReleaseImage();
            }
            return records;
        }

        /// <summary>
        /// Finns en post med nyckeln key i tabellen?
        /// </summary>
        protected bool Exists<TRecord>(string dir, string key) where TRecord : class, new()
        {
            using (var table = _tableFactory.CreateInstance<TRecord>(dir))
            {
                return table.Find(key, TA_SOKVILLK.EXAKTLIKA) == TA_STATUS.OK;
            }
        }

        /// <summary>
        /// Lägger till en ny post, fylld av fill, sist i tabellen.
        /// </summary>
        protected void Insert<TRecord>(IWritingTable<TRecord> table, Action<TRecord> fill) where TRecord : class, new()
        {
            table.SetNewCurrentRecord();
            fill(table.Current);
            table.NyPostFelkoll();
        }
    }
}
