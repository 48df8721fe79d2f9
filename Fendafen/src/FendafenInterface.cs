using System;

namespace FendafenInterface
{
    public enum TA_POSITION
    {
        /// <summary>Före den första posten.</summary>
        FIRST
    }

    public enum TA_RIKTNING
    {
        FÖRLÄNGS
    }

    public enum TA_SOKVILLK
    {
        EXAKTLIKA
    }

    public enum TA_STATUS
    {
        OK,
        /// <summary>Ingen fler post i den riktning som lästes.</summary>
        SLUT,
        EJ_HITTAD
    }

    public interface ITableFactory
    {
        /// <summary>
        /// Öppnar tabellen för posttypen T i mappen dir.
        /// </summary>
        IWritingTable<T> CreateInstance<T>(string dir) where T : class, new();
    }

    /// <summary>
    /// A table with a cursor: Current is the record the cursor stands on.
    /// </summary>
    public interface IWritingTable<T> : IDisposable where T : class, new()
    {
        T Current { get; }

        void LoadImage();

        void ReleaseImage();

        void Autolas();

        void SettCursor(TA_POSITION position);

        TA_STATUS LesPost(TA_RIKTNING riktning);

        /// <summary>
        /// Ställer markören på den post vars nyckelfält är key.
        /// </summary>
        TA_STATUS Find(string key, TA_SOKVILLK villkor);

        void SetNewCurrentRecord();

        /// <summary>
        /// Lägger till Current och skriver tabellen; ett fel kastas.
        /// </summary>
        void NyPostFelkoll();

        /// <summary>
        /// Tar bort Current och skriver tabellen; Current blir därefter posten som följde.
        /// </summary>
        TA_STATUS TaBortFelkoll();
    }

    public sealed class FendafenSingleton
    {
        private static readonly Lazy<FendafenSingleton> _instance = new Lazy<FendafenSingleton>(() => new FendafenSingleton());

        private FendafenSingleton()
        {
        }

        public static FendafenSingleton Instance => _instance.Value;
    }
}
