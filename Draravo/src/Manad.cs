/*
 * Holds a year and a month, built from a yyMM number or string or from a date, and gives the
 * month's first and last day and its neighbouring months.
 */
using System;
using System.Globalization;

namespace Draravo.CommonTypes
{
    /// <summary>
    /// En månad som yyMM, t.ex. 2601 för januari 2026. Tvåsiffriga år över 50 är 19xx.
    /// </summary>
    public struct Manad
    {
        private readonly int _ar;
        private readonly int _manad;

        public Manad(int yyMM)
        {
            _ar = yyMM / 100;
            // Two-digit years above 50 get 1900: 9912 becomes December 1999, while 5001 becomes
            // January 2050.
            _ar += _ar > 50 ? 1900 : 2000;
            _manad = yyMM % 100;
        }

        public Manad(DateTime date)
        {
            _ar = date.Year;
            _manad = date.Month;
        }

        public Manad(string yyMM) : this(int.Parse(yyMM, CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// Reverses the yyMM form: year 2026 and month 1 give 26 * 100 + 1 = 2601. May 2005 gives
        /// 501, which ToString prints as "0501".
        /// </summary>
        public int ToInt() => (_ar % 100) * 100 + _manad;

        public Manad Nesta => new Manad(StartDatum.AddMonths(1));

        public Manad Foregaende => new Manad(StartDatum.AddMonths(-1));

        public DateTime StartDatum => new DateTime(_ar, _manad, 1);

        public DateTime SlutDatum => StartDatum.AddMonths(1).AddDays(-1);

        public static bool operator <=(Manad a, Manad b) => a.StartDatum <= b.StartDatum;

        public static bool operator >=(Manad a, Manad b) => a.StartDatum >= b.StartDatum;

        public override string ToString() => ToInt().ToString("0000");
    }
}
