/*
 * Keeps each record type T in one JSON file per directory and offers three ways to read it.
 * Table<T> is a cursor over a list cached in memory; it can append and remove records, and it
 * writes the whole list back after each change. LazyLoadedTable<T> rereads the file on every
 * enumeration, and SnapshotTable<T> reads it once when it is built. All file access goes through
 * TableFile<T>, so the three share its file name, encoding and JSON settings but no in-memory
 * state. A Table's cache does not see writes made through another Table until LoadImage,
 * ReleaseImage or Autolas reloads or drops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FendafenInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendafenDatabase
{
    /// <summary>
    /// A table is the file &lt;dir&gt;/&lt;RECORD&gt;.EXD: a UTF-8 JSON array of the records, enums as
    /// names. A missing file is an empty table; a write rewrites the whole file.
    /// </summary>
    internal static class TableFile<T> where T : class, new()
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            Converters = new JsonConverter[] { new StringEnumConverter() },
            Formatting = Formatting.Indented
        };

        /// <summary>
        /// The first public property marked [Key]; Find compares its value as a string. Null if no
        /// property carries the attribute.
        /// </summary>
        public static readonly PropertyInfo KeyProperty =
            typeof(T).GetProperties().FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute), false));

        public static string PathOf(string dir) => Path.Combine(dir, typeof(T).Name + ".EXD");

        public static List<T> Read(string dir)
        {
            var path = PathOf(dir);
            if (!File.Exists(path))
            {
                return new List<T>();
            }
            // A file holding the JSON literal null deserializes to null, so it also yields an
            // empty list.
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path, Encoding.UTF8), _settings) ?? new List<T>();
        }

        public static void Write(string dir, List<T> rows)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(PathOf(dir), JsonConvert.SerializeObject(rows, _settings), Encoding.UTF8);
        }
    }

    public class TableFactory : ITableFactory
    {
        public IWritingTable<T> CreateInstance<T>(string dir) where T : class, new()
        {
            return new Table<T>(dir);
        }
    }

    public class Table<T> : IWritingTable<T> where T : class, new()
    {
        private readonly string _dir;
        private List<T> _image;
        /// <summary>
        /// -1 means before the first record, so the first LesPost moves to index 0.
        /// </summary>
        private int _position = -1;

        public Table(string dir)
        {
            _dir = dir;
        }

        public T Current { get; private set; }

        /// <summary>
        /// Read on first use and again only after ReleaseImage, Autolas or Dispose clears it, so
        /// changes other writers make to the file stay unseen in between.
        /// </summary>
        private List<T> Image => _image ?? (_image = TableFile<T>.Read(_dir));

        public void LoadImage()
        {
            _image = TableFile<T>.Read(_dir);
        }

        public void ReleaseImage()
        {
            _image = null;
        }

        /// <summary>
        /// Släpper den inlästa bilden så att filen läses på nytt vid nästa åtkomst.
        /// </summary>
        public void Autolas()
        {
            _image = null;
        }

        /// <summary>
        /// The position argument is not read: every call rewinds to before the first record and
        /// clears Current.
        /// </summary>
        public void SettCursor(TA_POSITION position)
        {
            _position = -1;
            Current = null;
        }

        /// <summary>
        /// The direction argument is not read, and it always steps forward. With three records and
        /// _position 2, 2 + 1 &gt;= 3 gives SLUT and leaves Current on the last record.
        /// </summary>
        public TA_STATUS LesPost(TA_RIKTNING riktning)
        {
            if (_position + 1 >= Image.Count)
            {
                return TA_STATUS.SLUT;
            }
            _position++;
            Current = Image[_position];
            return TA_STATUS.OK;
        }

        public TA_STATUS Find(string key, TA_SOKVILLK villkor)
        {
            // Compares the key property's string form with key using ordinal ==, and the first
            // match wins. The condition argument is not read. An int key 42 matches "42", and a
            // null key value matches "".
            var index = Image.FindIndex(r => Convert.ToString(TableFile<T>.KeyProperty.GetValue(r)) == key);
            if (index < 0)
            {
                return TA_STATUS.EJ_HITTAD;
            }
            _position = index;
            Current = Image[index];
            return TA_STATUS.OK;
        }

        public void SetNewCurrentRecord()
        {
            Current = new T();
        }

        /// <summary>
        /// Appends Current itself, so SetNewCurrentRecord or a found record must come first. It
        /// then rewrites the whole file and puts the cursor on the new last row.
        /// </summary>
        public void NyPostFelkoll()
        {
            Image.Add(Current);
            TableFile<T>.Write(_dir, Image);
            _position = Image.Count - 1;
        }

        /// <summary>
        /// Removes the record at the cursor, so a prior LesPost or Find must have placed it; with
        /// _position -1, RemoveAt throws. The cursor keeps its index, which now holds the next
        /// record.
        /// </summary>
        public TA_STATUS TaBortFelkoll()
        {
            Image.RemoveAt(_position);
            TableFile<T>.Write(_dir, Image);
            // Removing index 2 of 3 leaves 2 records; 2 < 2 fails, so the result is SLUT with
            // Current null.
            if (_position < Image.Count)
            {
                Current = Image[_position];
                return TA_STATUS.OK;
            }
            Current = null;
            return TA_STATUS.SLUT;
        }

        public void Dispose()
        {
            _image = null;
        }
    }

    /// <summary>
    /// Läser tabellen varje gång den räknas upp.
    /// </summary>
    public class LazyLoadedTable<T> : IEnumerable<T> where T : class, new()
    {
        private readonly string _dir;

        public LazyLoadedTable(string dir)
        {
            _dir = dir;
        }

        /// <summary>
        /// Each enumeration reads the file anew, so it reflects the last write made through any
        /// Table.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => TableFile<T>.Read(_dir).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Läser tabellen en gång, när den skapas.
    /// </summary>
    public class SnapshotTable<T> : IEnumerable<T>, IDisposable where T : class, new()
    {
        private List<T> _rows;

        public SnapshotTable(string dir)
        {
            // Later writes to the file are not seen by this instance.
            _rows = TableFile<T>.Read(dir);
        }

        public IEnumerator<T> GetEnumerator() => _rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            _rows = null;
        }
    }
}
