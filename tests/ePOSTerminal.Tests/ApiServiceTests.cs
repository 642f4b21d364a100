/*
 * Runs ApiService against an in-process backoffice server started on a free loopback port and
 * checks login, token handling, receipt and order calls, KDS notifications and the behaviour when
 * no server answers. xUnit creates a new instance for each test, so InitializeAsync starts a new
 * server and points the service at it before each test, and DisposeAsync shuts that server down
 * afterwards. The last test builds its own ApiService aimed at a port with nothing listening.
 */
using System.Net;
using System.Net.Sockets;
using Backoffice;
using LorlaNex.Services;
using Microsoft.AspNetCore.Builder;

namespace ePOSTerminal.Tests;

/// <summary>ApiService proti backoffice stand-inu, zagnanem v procesu na prostih vratih.</summary>
public class ApiServiceTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs before any test method, so the null-forgiving
    /// initializer is never read.
    /// </summary>
    private WebApplication _server = null!;
    private readonly ApiService _api = new();

    public async Task InitializeAsync()
    {
        (_server, var url) = await BackofficeServer.StartAsync("http://127.0.0.1:0");
        _api.SetBaseUrl(url);
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>
    /// Uses the demo credentials that the backoffice accepts; later calls in a test depend on the
    /// token this login stores in _api.
    /// </summary>
    private Task<ApiResponse<LoginResponse>> LoginAsync() => _api.LoginAsync("demo@eposterminal.si", "demo123");

    [Fact]
    public async Task LoginAsync_WrongPasswordIsRefused_RightPasswordKeepsTheTokenForLaterCalls()
    {
        var napacna = await _api.LoginAsync("demo@eposterminal.si", "napacno");
        var prijava = await LoginAsync();
        // Runs after the successful login with no token passed in, so it shows that _api kept the
        // token from LoginAsync.
        var poslovalnice = await _api.GetPoslovalniceAsync();

        Assert.False(napacna.Success);
        Assert.Equal(401, napacna.StatusCode);
        Assert.Equal("Napačen email ali geslo.", napacna.ErrorMessage);
        Assert.True(prijava.Success);
        Assert.Equal("Slovenija", prijava.Data!.Uporabnik!.Drzava);
        Assert.True(poslovalnice.Success);
        Assert.Equal(2, poslovalnice.Data!.Count);
    }

    [Fact]
    public async Task CallsWithoutTokenOrAfterLogout_AreRefused()
    {
        // No login has happened yet, so this call carries no token and is expected to get 401.
        var brez = await _api.GetArtikliAsync();
        var token = (await LoginAsync()).Data!.Token!;
        await _api.LogoutAsync();
        // Puts the logged-out token back by hand, so the 401 that follows shows the server itself
        // no longer accepts it, not only that the client dropped it.
        _api.SetAuthToken(token);
        var poOdjavi = await _api.GetArtikliAsync();

        Assert.Equal((false, 401), (brez.Success, brez.StatusCode));
        Assert.Equal((false, 401), (poOdjavi.Success, poOdjavi.StatusCode));
        // Still true after the refused calls, so CheckConnectionAsync reports reachability, not
        // authorization.
        Assert.True(await _api.CheckConnectionAsync());
    }

    [Fact]
    public async Task CreatePosRacunAsync_ThenGetPosRacunAsync_ReturnsTheStoredReceipt()
    {
        await LoginAsync();
        // Line totals 14.90 + 3.50 give 18.40; the single payment of 20 with NacinPlacilaID 1 is
        // expected to read back as "Gotovina".
        var ustvarjen = await _api.CreatePosRacunAsync(new CreatePosRacunDto
        {
            StevilkaRacuna = "P1-B1-7", PoslovalnicaID = 1, BlagajnaID = 1, ZnesekSkupaj = 18.40m, PlaciloZnesek = 20m, Status = "Placano", DelavecID = 1,
            Postavke = new() { new PosRacunPostavkaDto { ArtikelID = 2, Naziv = "Dunajski zrezek", Kolicina = 1, Cena = 14.90m, DDV = 9.5m, ZnesekSkupaj = 14.90m },
                               new PosRacunPostavkaDto { ArtikelID = 7, Naziv = "Pivo 0,5 l", Kolicina = 1, Cena = 3.50m, DDV = 22m, ZnesekSkupaj = 3.50m } },
            Placila = new() { new PosRacunPlaciloDto { NacinPlacilaID = 1, Znesek = 20m } }
        });
        var id = ustvarjen.Data!.PosRacunID;
        // The status changes before the reads, so both reads expect "Stornirano" rather than the
        // "Placano" sent at creation.
        await _api.UpdatePosRacunStatusAsync(id, "Stornirano");
        var prebran = await _api.GetPosRacunAsync(id);
        var podrobno = await _api.GetPosRacunDetailAsync(id);

        Assert.True(ustvarjen.Success);
        Assert.True(id > 0);
        Assert.Equal(("P1-B1-7", 18.40, 1, "Stornirano"), (prebran.Data!.StevilkaRacuna, prebran.Data.ZnesekSkupaj, prebran.Data.UporabnikID, prebran.Data.Status));
        Assert.Equal(new[] { "Dunajski zrezek", "Pivo 0,5 l" }, podrobno.Data!.Postavke!.Select(p => p.ArtikelNaziv));
        Assert.Equal("Gotovina", Assert.Single(podrobno.Data.Placila!).NacinPlacilaNaziv);
        // The id after the one just created is expected not to exist, giving 404.
        Assert.Equal(404, (await _api.GetPosRacunAsync(id + 1)).StatusCode);
    }

    [Fact]
    public async Task PostavkaPripravljena_AddsKdsNotificationForTheOrdersRegister_ReturnedAfterLastId()
    {
        await LoginAsync();
        var narocilo = (await _api.CreateNarociloAsync(new CreateNarociloDto
        {
            PoslovalnicaID = 1, BlagajnaID = 2, OznakaMize = "M4",
            Postavke = new() { new CreateNarociloPostavkaDto { ArtikelID = 1, Kolicina = 2 } }
        })).Data!;
        var postavka = Assert.Single(narocilo.Postavke!);

        await _api.PostavkaPripravljenaAsync(postavka.NarociloPostavkaID);
        // The order was made on register 2 of location 1, and lastId 0 asks for every
        // notification. The same query for register 1 must be empty.
        var obvestila = await _api.GetKdsObvestilaAsync(0, 1, 2);
        var drugaBlagajna = await _api.GetKdsObvestilaAsync(0, 1, 1);
        // Passing the id of the notification just returned asks only for newer ones, and there are
        // none.
        var poZadnjem = await _api.GetKdsObvestilaAsync(obvestila.Data![0].ObvestiloID, 1, 2);

        var obvestilo = Assert.Single(obvestila.Data);
        Assert.Equal(("PostavkaPripravljena", narocilo.NarociloID, postavka.NarociloPostavkaID), (obvestilo.Tip, obvestilo.NarociloID, obvestilo.NarociloPostavkaID));
        Assert.Equal("Pripravljeno", (await _api.GetNarociloAsync(narocilo.NarociloID)).Data!.Status);
        Assert.Empty(drugaBlagajna.Data!);
        Assert.Empty(poZadnjem.Data!);
    }

    [Fact]
    public async Task UnreachableOrMissingServer_GivesFailureWithMessage_AFailedDeleteThrows()
    {
        // Opening and then stopping a listener finds a free port that has nothing listening on it
        // afterwards.
        var zaprta = new TcpListener(IPAddress.Loopback, 0);
        zaprta.Start();
        var port = ((IPEndPoint)zaprta.LocalEndpoint).Port;
        zaprta.Stop();
        var api = new ApiService();
        api.SetBaseUrl($"http://127.0.0.1:{port}");

        // An unreachable server gives a failed result with IsOffline set rather than an exception,
        // while DeleteArtikelAsync below throws HttpRequestException.
        var prijava = await api.LoginAsync("demo@eposterminal.si", "demo123");
        await api.LogoutAsync();
        await Assert.ThrowsAsync<HttpRequestException>(() => api.DeleteArtikelAsync(1));
        var povezava = await api.CheckConnectionAsync();
        // An empty base URL still makes CheckConnectionAsync return false instead of throwing.
        api.SetBaseUrl("");

        Assert.False(prijava.Success);
        Assert.True(prijava.IsOffline);
        Assert.False(string.IsNullOrEmpty(prijava.ErrorMessage));
        Assert.False(povezava);
        Assert.False(await api.CheckConnectionAsync());
    }
}
