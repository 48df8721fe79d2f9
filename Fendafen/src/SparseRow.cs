using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Fendafen
{
    /// <summary>
    /// A sparse row of named fields.
    /// Internally this uses a dictionary to store the fields.
    /// </summary>
    /// <remarks>
    /// The field values can be accessed using the indexer accepting the column name.
    /// </remarks>
    [Serializable]
    public class SparseRow : IEnumerable, ISerializable
    {
        private const string NullValue = "EWI.WebService.NullType";

        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        public object this[string idx]
        {
            get
            {
                // A missing name throws KeyNotFoundException, so check ContainsKey first.
                return _fields[idx];
            }

            set
            {
                // Adds the field or overwrites an existing one.
                _fields[idx] = value;
            }
        }

        public int FieldCount => _fields.Count;

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var f in Headings)
            {
                sb.Append(f);
                sb.Append("=");
                // A null value appends nothing, giving "a=;".
                sb.Append(this[f]);
                sb.Append(";");
            }

            return sb.ToString();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (var i in _fields)
            {
                // Dictionary keys are unique, so AddValue never sees a duplicate name here.
                info.AddValue(i.Key, i.Value);
            }
        }

        public bool Matches(SparseRow otherRow)
        {
            foreach (var field in Headings)
            {
                // Only this row's fields are compared, so extra fields in otherRow are ignored and
                // the result is not symmetric. A field missing from otherRow makes the rows differ.
                if (!otherRow.ContainsKey(field) || !Equals(this[field], otherRow[field]))
                {
                    return false;
                }
            }

            return true;
        }

        /////////////////////////////////////////////////
        // Implement IEnumerable
        public IEnumerator GetEnumerator()
        {
            // Yields KeyValuePair<string, object> items, not bare values.
            return _fields.GetEnumerator();
        }

        public IEnumerable<string> Headings => _fields.Keys;
        public bool ContainsKey(string key) => _fields.ContainsKey(key);
    }
}
