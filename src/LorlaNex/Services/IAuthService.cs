/*
 * Declares login with optional poslovalnica and blagajna ids, session lookup and checks, and
 * logout.
 */
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services;

public interface IAuthService
{
    Task<AuthResult> LoginAsync(string email, string password, int? poslovalnicaId, int? blagajnaId);
    Task<bool> IsLoggedInAsync();
    Task LogoutAsync();
    Task<SessionInfo?> GetCurrentSessionAsync();
}
