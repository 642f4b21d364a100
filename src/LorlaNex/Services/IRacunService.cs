using LorlaNex.Models;

namespace LorlaNex.Services
{
    /// <summary>
    /// Service za ustvarjanje, tiskanje in transfer računov
    /// </summary>
    public interface IRacunService
    {
        /// <summary>
        /// Ustvari račun, natisne ga in po potrebi pošlje na centralni sistem
        /// </summary>
        Task<RacunResult> CreateAndSendRacunAsync(RacunData data);
        
        /// <summary>
        /// Natisne kopijo računa
        /// </summary>
        Task<bool> PrintCopyAsync(int posRacunLocalId);
    }
}
