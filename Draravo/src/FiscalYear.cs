/*
 * Fiscal year model: a run of months with fixed start and end dates, a closed flag, and links to
 * neighbouring years. The constructor taking a REKAR row also links itself into the previous year,
 * so years built in order form a chain. IsSecondOpen reads that chain, and DatabasePath uses it to
 * decide which year's folder holds the data. Start, End and Closed are fixed at construction, and
 * their setters discard any value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Runtime.Serialization;
using Draravo.CommonTypes;
using FendafenDatabase;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Draravo
{
    [DataContract(Name="FiscalYear", Namespace="https://api.acme.example/api/")]
    public class FiscalYear : DraravoObject {
        /// <summary>
        /// Root folder for the company's data. Each year's folder sits under it, named by the start
        /// date in yyMM form.
        /// </summary>
        private readonly string _companyDataDirectory;
        private readonly DateTime _start;
        private readonly DateTime _end;
        private readonly List<Manad> _months;
        private readonly bool _primary;
        private readonly bool _closed;

        /// <summary>
        /// The setter ignores the value. Assigning to it, during deserialization too, leaves Start
        /// as the constructor computed it.
        /// </summary>
        [DataMember(Order = 2)]
        [Display(Name = "Start")]
        [DisplayFormat(DataFormatString="{0:yyyy-MM-dd}", ApplyFormatInEditMode=true)]
        public DateTime Start { get { return _start; } set {} }

        [DataMember(Order = 3)]
        [Display(Name = "Slut")]
        [DisplayFormat(DataFormatString="{0:yyyy-MM-dd}", ApplyFormatInEditMode=true)]
        public DateTime End { get { return _end; } set {} }

        public IEnumerable<Manad> Months { get { return _months; } }

        /// <summary>
        /// Set only by the REKAR constructor. The other constructors leave it null, which makes
        /// IsSecondOpen false.
        /// </summary>
        public FiscalYear PreviousYear { get; private set; }

        public FiscalYear NextYear { get; set; }

        [DataMember(Order = 4)]
        [Display(Name = "Avslutat")]
        public bool Closed { get { return _closed; } set {} }

        [DataMember(Order = 1)]
        [Display(Name = "Id")]
        public string Id { get; set; }

        public int InternalId { get; set; }

        public FiscalYear() : base (null) { }
        
        /// <summary>
        /// Sets previousYear.NextYear to this year, so the previous year must be constructed first.
        /// Id is the text form of Start_man, and InternalId is its numeric value.
        /// </summary>
        public FiscalYear(string companyDataDirectory, REKAR r, FiscalYear previousYear, IDraravoContext context) : base (context)
        {
            this.PreviousYear = previousYear;
            if (previousYear != null) {
                this.PreviousYear.NextYear = this;
            }
                     
            _companyDataDirectory = companyDataDirectory;
            this.InternalId = r.Start_man;
            this.Id = r.Start_man.ToString();
            var firstOfFiscalYear = new Manad(r.Start_man);
            var lastOfFiscalYear = new Manad(r.Slut_man);
        
            var currentMonth = firstOfFiscalYear;
            _months = new List<Manad>();
            // A do-while loop, so the first month is always added, even if Slut_man does not come
            // after Start_man. Months are reached through Nesta until the current month compares
            // greater than the last month.
            do {
                _months.Add(currentMonth);
                currentMonth = currentMonth.Nesta;
            } while (currentMonth <= lastOfFiscalYear);
            
            _start = firstOfFiscalYear.StartDatum;
            _end = lastOfFiscalYear.SlutDatum;
            _primary = false;
            
            // Unclosed gives false. Invalid and the four closed statuses give true. Any other
            // status leaves _closed at its default of false.
            switch (r.Status) {
                case ARS_STATUS_ENUM.Invalid:
                case ARS_STATUS_ENUM.AutoClosed:
                case ARS_STATUS_ENUM.Manually_closed:
                case ARS_STATUS_ENUM.Closed:
                case ARS_STATUS_ENUM.Forced_Closed:
                    _closed = true;
                    break;
                case ARS_STATUS_ENUM.Unclosed:
                    _closed = false;
                    break;
            }
        }
        
        /// <summary>
        /// Builds a standalone year with no previous year, no Id and no InternalId. It is always
        /// marked closed.
        /// </summary>
        public FiscalYear(string companyDataDirectory, Manad start_man, Manad slut_man, IDraravoContext context) : base (context)
        {
            this.PreviousYear = null;
            
            _companyDataDirectory = companyDataDirectory;

            var lastOfFiscalYear = slut_man;
            var firstOfFiscalYear = start_man;
        
            var currentMonth = firstOfFiscalYear;
            _months = new List<Manad>();
            do {
                _months.Add(currentMonth);
                currentMonth = currentMonth.Nesta;
            } while (currentMonth <= lastOfFiscalYear);
            
            _start = firstOfFiscalYear.StartDatum;
            _end = lastOfFiscalYear.SlutDatum;
            _primary = false;
            _closed = true;
        }

        /// <summary>
        /// True only when a previous year exists and that year is not closed.
        /// </summary>
        public bool IsSecondOpen {
            get {
                if (this.PreviousYear == null) {
                    return false;
                }
                if (this.PreviousYear.Closed) {
                    return false;
                }
                return true;
            }
        }
        
        public bool IsWithin(Manad manad)
        {
            return IsWithin(manad.StartDatum);
        }

        /// <summary>
        /// Both bounds are inclusive: a date equal to _start or _end counts as within the year.
        /// </summary>
        public bool IsWithin(DateTime date)
        {
            if (date < _start) {
                return false;
            }
            if (date > _end) {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// When this year is second-open, the path is taken from the previous year. That call
        /// applies the same test again, so it walks back through open predecessors. It stops at the
        /// first year whose predecessor is missing or closed.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                if (this.IsSecondOpen) {
                    return this.PreviousYear.DatabasePath;
                }
                // A year starting in May 2023 resolves to the folder "2305" under the company
                // directory.
                string path = System.IO.Path.Combine(_companyDataDirectory, _start.ToString("yyMM"));
                return path;
            }
        }
        
        /// <summary>
        /// Always this year's own folder, without the second-open redirect that DatabasePath
        /// applies.
        /// </summary>
        public string PeriodDatabasePath
        {
            get
            {
                string path = System.IO.Path.Combine(_companyDataDirectory, _start.ToString("yyMM"));
                return path;
            }
        }

        /// <summary>
        /// A "Filarkiv" subfolder inside this year's own folder, which is never redirected to an
        /// earlier year.
        /// </summary>
        public string DocumentDirectoryPath {
            get {
                return System.IO.Path.Combine(_companyDataDirectory, _start.ToString("yyMM"), "Filarkiv");                
            }
        }
        
        public DateTime LastCoveredDate {
            get { return _end; }
        }

        /// <summary>
        /// A year from January to December 2023 prints as "2301-2312".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0:yyMM}-{1:yyMM}", this.Start, this.End);
        }
    }
}
