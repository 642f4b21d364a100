using LorlaNex.Models;

namespace LorlaNex.Services
{
    /// <summary>
    /// Service za ustvarjanje, tiskanje in transfer raÄunov
    /// </summary>
    public interface IRacunService
    {
        /// <summary>
        /// Ustvari raÄun, natisne ga in po potrebi poÅ¡lje na centralni sistem
        /// </summary>
        Task<RacunResult> CreateAndSendRacunAsync(RacunData data);
        
        /// <summary>
        /// Natisne kopijo raÄuna
        /// </summary>
        Task<bool> PrintCopyAsync(int posRacunLocalId);
    }
}
