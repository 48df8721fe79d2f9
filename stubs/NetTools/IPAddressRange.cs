// Stand-in for the IPAddressRange package (namespace NetTools), which no registry here serves:
// only the "a.b.c.d - e.f.g.h" form and Contains, the members RequestHelpers calls.
using System.Net;

namespace NetTools
{
    public class IPAddressRange
    {
        public IPAddress Begin { get; private set; }
        public IPAddress End { get; private set; }

        /// <summary>
        /// Only the "a - b" form parses here; the package also takes CIDR and single addresses.
        /// </summary>
        public static bool TryParse(string ipRangeString, out IPAddressRange ipRange)
        {
            ipRange = null;
            var delar = (ipRangeString ?? "").Split('-');
            if (delar.Length != 2
                || !IPAddress.TryParse(delar[0].Trim(), out IPAddress begin)
                || !IPAddress.TryParse(delar[1].Trim(), out IPAddress end)
                || begin.AddressFamily != end.AddressFamily)
                return false;
            ipRange = new IPAddressRange { Begin = begin, End = end };
            return true;
        }

        public bool Contains(IPAddress ipaddress)
        {
            if (ipaddress.AddressFamily != Begin.AddressFamily)
                return false;
            return Compare(Begin, ipaddress) <= 0 && Compare(ipaddress, End) <= 0;
        }

        private static int Compare(IPAddress a, IPAddress b)
        {
            byte[] x = a.GetAddressBytes(), y = b.GetAddressBytes();
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                    return x[i].CompareTo(y[i]);
            }
            return 0;
        }
    }
}
