using System.Text.RegularExpressions;

namespace Draravo
{
    public static class Namespaces
    {
        /// <summary>XML-namnrymden för API:ets objekt.</summary>
        public const string API = "https://api.draravo.example/api/";
    }

    /// <summary>
    /// Nyckeln till en verifikation: räkenskapsår (Rekar), serie och verifikationsnummer.
    /// </summary>
    public class RSV
    {
        public RSV(int rekar, int serie, int vernr)
        {
            Rekar = rekar;
            Serie = serie;
            Vernr = vernr;
        }

        public int Rekar { get; }
        public int Serie { get; }
        public int Vernr { get; }
    }

    /// <summary>
    /// Organisationsnummer: tio siffror skrivs NNNNNN-NNNN och tolv NNNNNNNN-NNNN; annan text som den är.
    /// </summary>
    public class OrganizationId
    {
        private readonly string _text;

        public OrganizationId(string orgnr)
        {
            _text = orgnr;
            if (orgnr != null && Regex.IsMatch(orgnr, "^([0-9]{10}|[0-9]{12})$"))
            {
                _text = orgnr.Insert(orgnr.Length - 4, "-");
            }
        }

        public override string ToString() => _text;
    }

    /// <summary>
    /// Delar en postadress i postnummer ("123 45" eller "12345" först) och ort (resten).
    /// </summary>
    public class ZipAndCity
    {
        public ZipAndCity(string postadr)
        {
            if (postadr == null)
            {
                return;
            }
            var m = Regex.Match(postadr, @"^\s*([0-9]{3} ?[0-9]{2})\b\s*(.*)$");
            ZIP = m.Success ? m.Groups[1].Value : null;
            City = (m.Success ? m.Groups[2].Value : postadr).Trim();
        }

        public string ZIP { get; }
        public string City { get; }
    }

    /// <summary>Momssats på en fakturarad.</summary>
    public enum SD_MOMSSATS
    {
        OKEND,
        MOMSFRI,
        OREDUCERAD,
        REDUCERAD_1,
        REDUCERAD_2
    }
}
