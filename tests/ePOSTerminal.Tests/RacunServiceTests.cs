/*
 * Tests receipt issuing end to end. Before each test, a backoffice web server starts on a free
 * loopback port and the ApiService logs in. The login, shop, register and print and FURS settings
 * are then saved in a temporary local database. Each test issues the same two-line receipt through
 * RacunService. The first test checks numbering, local storage, the upload and the written receipt
 * text. The second stops the server first and expects the receipt to be numbered, kept as pending
 * and still written. DisposeAsync stops the server and removes the data folder.
 */
using Backoffice;
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using Microsoft.AspNetCore.Builder;

namespace ePOSTerminal.Tests;

/// <summary>J14 (storitev): RacunService z LocalDbService in ApiService proti backoffice stand-inu.</summary>
public class RacunServiceTests : IAsyncLifetime
{
    /// <summary>
    /// Each test gets its own folder and database, so receipt numbering starts at 000001 in every
    /// test.
    /// </summary>
    private readonly TempDataFolder _data = new();
    private readonly ApiService _api = new();
    private WebApplication _server = null!;

    public async Task InitializeAsync()
    {
        (_server, var url) = await BackofficeServer.StartAsync("http://127.0.0.1:0");
        _api.SetBaseUrl(url);
        // Data is taken with the null-forgiving operator, so a failed login shows up as a null
        // reference. The token, expiry and user fields feed the PrijavaInfo saved next.
        var prijava = (await _api.LoginAsync("demo@eposterminal.si", "demo123")).Data!;
        await _data.Db.SavePrijavaAsync(new PrijavaInfo
        {
            Token = prijava.Token, TokenPotece = prijava.Potece, JeVeljavna = true, UporabnikID = prijava.Uporabnik!.UporabnikID, RacunID = prijava.Uporabnik.RacunID,
            DrzavaPodjetja = prijava.Uporabnik.Drzava, DavcnaStevilka = prijava.Uporabnik.DavcnaStevilka, PoslovalnicaID = 1, BlagajnaID = 1
        });
        // Both settings are saved before any receipt is issued. The assertions expect a receipt
        // text file and a CakaNaFurs status with these settings in place.
        await _data.Db.SaveNastavitevAsync("PrintTestMode", "True");
        await _data.Db.SaveNastavitevAsync("FursSlovenijaAktivno", "True");
    }

    public async Task DisposeAsync()
    {
        await _server.DisposeAsync();
        _data.Dispose();
    }

    /// <summary>
    /// The total is 14.90 + 3.50 = 18.40, and the cash payment of 20 exceeds it. The first line
    /// carries its VAT rate itself, while the second has it only through Artikel. Both rates (9.5
    /// and 22) must still reach the stored and uploaded lines.
    /// </summary>
    private Task<RacunResult> IzdajAsync() => new RacunService(_api, _data.Db).CreateAndSendRacunAsync(new RacunData
    {
        PoslovalnicaID = 1, BlagajnaID = 1, DelavecID = 1, DelavecIme = "Ana Novak", TotalZnesek = 18.40m,
        Postavke = { new CartItem { ArtikelID = 2, Naziv = "Dunajski zrezek", Kolicina = 1, Cena = 14.90m, StopnjaDDV = 9.5m },
                     new CartItem { ArtikelID = 7, Naziv = "Pivo 0,5 l", Kolicina = 1, Cena = 3.50m, Artikel = new ArtikelDTO { ArtikelID = 7, Naziv = "Pivo 0,5 l", ProdajnaCena = 3.50m, StopnjaDDV = 22m } } },
        Placila = { new PlaciloItem { NacinPlacilaID = 1, NacinPlacilaNaziv = "Gotovina", Znesek = 20m } }
    });

    /// <summary>
    /// Assert.Single fails unless exactly one file was written to the ePOSTerminal_Racuni
    /// subfolder.
    /// </summary>
    private string BesediloRacuna() => File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(_data.Path, "ePOSTerminal_Racuni"))));

    [Fact]
    public async Task CreateAndSendRacunAsync_NumbersSavesUploadsAndWritesTheReceiptText()
    {
        var rezultat = await IzdajAsync();

        var racun = Assert.Single(await _data.Db.GetPosRacuniAsync());
        var naStrezniku = await _api.GetPosRacunAsync(rezultat.PosRacunID!.Value);
        var besedilo = BesediloRacuna();
        Assert.True(rezultat.Success, rezultat.ErrorMessage);
        // The expected number is 1-1, then the year modulo 100 padded to two digits, then the
        // counter padded to six digits.
        Assert.Equal($"1-1-{DateTime.Now.Year % 100:D2}-000001", rezultat.StevilkaRacuna);
        Assert.Equal((rezultat.PosRacunID, true, rezultat.StevilkaRacuna), (racun.PosRacunID, racun.JeSinhronizirano, racun.StevilkaRacuna));
        Assert.Equal((rezultat.StevilkaRacuna, 18.40), (naStrezniku.Data!.StevilkaRacuna, naStrezniku.Data.ZnesekSkupaj));
        Assert.Equal(new[] { 9.5m, 22m }, (await _data.Db.GetPosRacunPostavkeAsync(racun.LocalID)).Select(p => p.StopnjaDDV));
        Assert.Equal(new[] { 9.5m, 22m }, (await _api.GetPosRacunDetailAsync(racun.PosRacunID!.Value)).Data!.Postavke!.Select(p => p.StopnjaDDV));
        Assert.Equal(20m, Assert.Single(await _data.Db.GetPosRacunPlacilaAsync(racun.LocalID)).Znesek);
        // The upload succeeded, yet the FURS status remains CakaNaFurs.
        Assert.Equal("CakaNaFurs", racun.FursStatus);
        Assert.Contains(rezultat.StevilkaRacuna!, besedilo);
        Assert.Contains("Dunajski zrezek", besedilo);
        Assert.Contains("ZOI: " + racun.ZOI, besedilo);
        Assert.Empty(await _data.Db.GetPendingPosRacuniAsync());
    }

    [Fact]
    public async Task CreateAndSendRacunAsync_ServerDown_ReceiptIsKeptAsPendingAndStillWritten()
    {
        // With the server stopped, the upload inside IzdajAsync fails.
        await _server.StopAsync();

        var rezultat = await IzdajAsync();

        var racun = Assert.Single(await _data.Db.GetPendingPosRacuniAsync());
        // Issuing still counts as a success. The server ID stays null, and the error appears in
        // both ErrorMessage and the receipt's Opomba.
        Assert.True(rezultat.Success);
        Assert.Null(rezultat.PosRacunID);
        Assert.False(string.IsNullOrEmpty(rezultat.ErrorMessage));
        Assert.Null(racun.PosRacunID);
        Assert.Equal(rezultat.StevilkaRacuna, racun.StevilkaRacuna);
        Assert.Contains("API sync napaka", racun.Opomba);
        Assert.Contains(rezultat.StevilkaRacuna!, BesediloRacuna());
    }
}
