using LorlaNex.Models;

namespace LorlaNex.Services
{
    /// <summary>
    /// Servis za sinhronizacijo podatkov s centralnim streÅ¾nikom
    /// </summary>
    public interface ISyncService
    {
        /// <summary>
        /// Ali se trenutno izvaja sync naroÄil (za prepreÄitev preklapljanja)
        /// </summary>
        bool IsNarocilaSyncRunning { get; }

        /// <summary>
        /// Sinhronizira vsa pending naroÄila na streÅ¾nik
        /// </summary>
        Task<SyncResult> SyncNarocilaAsync();

        /// <summary>
        /// Sinhronizira vse pending raÄune na streÅ¾nik
        /// </summary>
        Task<SyncResult> SyncPosRacuniAsync();

        /// <summary>
        /// Sinhronizira vse pending zakljuÄke blagajne
        /// </summary>
        Task<SyncResult> SyncZakljuckiAsync();

        /// <summary>
        /// Sinhronizira pending raÄune na FURS eFiskalizacija Slovenija
        /// </summary>
        Task<SyncResult> SyncFiskalizacijaSlovenijaAsync(int? poslovalnicaId = null, int? blagajnaId = null);

        Task<SyncResult> SyncAllAsync(int racunId, int poslovalnicaId);

    }
}
