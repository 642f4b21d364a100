using LorlaNex.Models;

namespace LorlaNex.Services
{
    /// <summary>
    /// Servis za sinhronizacijo podatkov s centralnim strežnikom
    /// </summary>
    public interface ISyncService
    {
        /// <summary>
        /// Ali se trenutno izvaja sync naročil (za preprečitev preklapljanja)
        /// </summary>
        bool IsNarocilaSyncRunning { get; }

        /// <summary>
        /// Sinhronizira vsa pending naročila na strežnik
        /// </summary>
        Task<SyncResult> SyncNarocilaAsync();

        /// <summary>
        /// Sinhronizira vse pending račune na strežnik
        /// </summary>
        Task<SyncResult> SyncPosRacuniAsync();

        /// <summary>
        /// Sinhronizira vse pending zaključke blagajne
        /// </summary>
        Task<SyncResult> SyncZakljuckiAsync();

        /// <summary>
        /// Sinhronizira pending račune na FURS eFiskalizacija Slovenija
        /// </summary>
        Task<SyncResult> SyncFiskalizacijaSlovenijaAsync(int? poslovalnicaId = null, int? blagajnaId = null);

        /// <summary>
        /// Unlike the other sync methods, this one needs racunId and poslovalnicaId. Both are plain
        /// ints, not optional nullable filters like those of SyncFiskalizacijaSlovenijaAsync, so
        /// callers must always supply them.
        /// </summary>
        Task<SyncResult> SyncAllAsync(int racunId, int poslovalnicaId);

    }
}
