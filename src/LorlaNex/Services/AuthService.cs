/*
 * Signs a user in through the API service and keeps the resulting session in the local database.
 * The logged-in check and the current-session lookup are answered from that local copy without
 * contacting the API. LoginAsync must succeed before IsLoggedInAsync can return true, and
 * LogoutAsync calls the API before clearing the local session.
 */
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services;

public class AuthService : IAuthService
{
    private readonly IApiService _apiService;
    private readonly ILocalDbService _localDb;

    public AuthService(IApiService apiService, ILocalDbService localDb)
    {
        _apiService = apiService;
        _localDb = localDb;
    }

    /// <summary>
    /// poslovalnicaId is sent to the API, while blagajnaId is only stored in the session. Any
    /// exception becomes a failed AuthResult that carries its message, so callers get a result
    /// instead of an exception.
    /// </summary>
    public async Task<AuthResult> LoginAsync(string email, string password, int? poslovalnicaId, int? blagajnaId)
    {
        try
        {
            var apiResult = await _apiService.LoginAsync(email, password, poslovalnicaId);

            if (apiResult.Success && apiResult.Data?.Uporabnik != null)
            {
                // The session always has Id 1. Its expiry is set locally to eight hours from now
                // rather than read from the API response, and a missing PoslovalnicaID is stored
                // as 0.
                var session = new SessionInfo
                {
                    Id = 1,
                    Username = email,
                    Token = apiResult.Data.Token,
                    RefreshToken = apiResult.Data.RefreshToken,
                    TokenExpires = DateTime.Now.AddHours(8),
                    RacunID = apiResult.Data.Uporabnik.RacunID,
                    PoslovalnicaID = apiResult.Data.Uporabnik.PoslovalnicaID ?? 0,
                    UporabnikID = apiResult.Data.Uporabnik.UporabnikID,
                    BlagajnaID = blagajnaId,
                    DatumPrijave = DateTime.Now,
                    NazivPodjetja = $"{apiResult.Data.Uporabnik.Ime} {apiResult.Data.Uporabnik.Priimek}"
                };

                await _localDb.SaveSessionAsync(session);

                return new AuthResult
                {
                    Success = true,
                    Session = session
                };
            }

            return new AuthResult
            {
                Success = false,
                ErrorMessage = apiResult.ErrorMessage ?? "Napačni podatki"
            };
        }
        catch (Exception ex)
        {
            return new AuthResult
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    public async Task<bool> IsLoggedInAsync()
    {
        var session = await _localDb.GetSessionAsync();
        // Only local state is checked; the token itself is not validated against the API.
        return session != null && !string.IsNullOrEmpty(session.Token) && session.TokenExpires > DateTime.Now;
    }

    public async Task LogoutAsync()
    {
        await _apiService.LogoutAsync();
        await _localDb.ClearSessionAsync();
    }

    public async Task<SessionInfo?> GetCurrentSessionAsync()
    {
        return await _localDb.GetSessionAsync();
    }
}

public class AuthResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public SessionInfo? Session { get; set; }
}
