/*
 * Holds one month's lock state read from an INI section. The month is the section name with its
 * first seven characters removed.
 */
using System;
using System.Collections.Generic;
using INIFileParser;

namespace Draravo {
	public class Lock {
		public Draravo.CommonTypes.Manad Month { get; }
		public bool Locked { get; }
		public string LockedBy { get; }
		public DateTime LockedDate { get; }

		public Lock(IniFileSection sect) {
			Month = new Draravo.CommonTypes.Manad(sect.Name.Remove(0, 7));
            // Any value other than "J" means unlocked.
            Locked = sect.get_key("Last") == "J";
			LockedBy = sect.get_key("LastAv");
			LockedDate = DateFromText(sect.get_key("LastDatum"));
		}

        /// <summary>
        /// An empty string gives DateTime's default. Four characters are read as month then year,
        /// with day 1; longer strings are read as month, day, year, two digits each. Years above 50
        /// get 1900 added, so 51 becomes 1951, while 50 and below get 2000 added.
        /// </summary>
        private DateTime DateFromText(string datestr) {
			if (datestr == "")
				return new DateTime();
			int year;
			int month = Int32.Parse(datestr.Substring(0, 2));
			int day;
			if (datestr.Length == 4) {
				year = Int32.Parse(datestr.Substring(2, 2));
				day = 1;
			} else {
				year = Int32.Parse(datestr.Substring(4, 2));
				day = Int32.Parse(datestr.Substring(2, 2));
			}
			if (year > 50)
				year += 1900;
			else
				year += 2000;
			return new DateTime(year, month, day);
		}
    }
}
