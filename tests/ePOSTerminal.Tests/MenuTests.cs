/*
 * Runs the whole app through TestApp and its simulated screen. The tests cover language switching
 * and the saved choice, the status line with its pending-order count and timed upload, the offline
 * state, and the alert shown when a line is marked ready.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

/// <summary>Main menu jobs: J5 language, J6 online status, pending counter and automatic upload, J7 kitchen alerts.</summary>
public class MenuTests
{
    /// <summary>
    /// Saves an order with one line locally without uploading it, so it counts as pending until a
    /// sync.
    /// </summary>
    private static async Task<int> PendingOrderAsync(ILocalDbService db)
    {
        var id = await db.SaveNarociloAsync(new NarociloLokalno
        {
            RacunID = 1, PoslovalnicaID = 1, BlagajnaID = 1, DelavecID = 1, DelavecIme = "Ana Novak",
            MizaOznaka = "M1", StevilkaNarocila = "A-1", Status = "Poslano", ZnesekSkupaj = 4.5m
        });
        await db.SaveNarociloPostavkeAsync(id, new()
        {
            new() { ArtikelID = 1, ArtikelNaziv = "Goveja juha", Kolicina = 1, Cena = 4.5m, StopnjaDDV = 9.5m, ProizvodnoMestoID = 1 }
        });
        return id;
    }

    [Fact]
    public async Task J5_ChangeLanguage_TextsChangeAndTheChoiceIsKept_AlsoFromAMenuBuiltInAnotherLanguage()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();

        // Pick finds the picker by its label in the current language, so each switch changes the
        // label the next Pick must use.
        app.Screen.Pick("Jezik", "Македонски");
        Assert.Contains("[НАРАЧКИ]", app.Screen.Show());
        app.Screen.Pick("Јазик", "Shqip");
        Assert.Contains("[POROSITË]", app.Screen.Show());
        Assert.Equal("sq", await db.GetNastavitevAsync("Language"));

        // After Restart the menu is built from the saved setting, so it starts in sq.
        app.Restart();                                  // the menu is built in the saved sq
        Assert.Contains("[POROSITË]", app.Screen.Show());
        app.Screen.Pick("Gjuha", "Slovenščina");
        Assert.Contains("[POS TERMINAL]", app.Screen.Show());
        Assert.Contains("[NAROČILA]", app.Screen.Show());
        app.Screen.Pick("Jezik", "Македонски");
        Assert.Contains("[НАРАЧКИ]", app.Screen.Show());
    }

    [Fact]
    public async Task J6_PendingOrdersAreCountedAndUploadedEveryTenSeconds()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var id = await PendingOrderAsync(db);

        // The app is restarted so the menu reads the pending order when it starts.
        app.Restart();
        Assert.Contains("Pripravljen", app.Screen.Show());
        Assert.Contains("Offline: 1", app.Screen.Show());

        // Eleven seconds covers one ten-second upload cycle; afterwards the order carries a server
        // NarociloID that the server can return.
        app.Screen.Wait(11_000);

        Assert.DoesNotContain("Offline: 1", app.Screen.Show());
        var narocilo = await db.GetNarociloAsync(id);
        Assert.True(narocilo!.JeSinhronizirano);
        Assert.True((await app.Get<IApiService>().GetNarociloAsync(narocilo.NarociloID!.Value)).Success);
    }

    [Fact]
    public async Task J6_ServerDown_ShowsOffline()
    {
        await using var app = await TestApp.StartAsync();
        await app.StopServerAsync();

        // The app is restarted after the server stops, so the status check on start finds it down.
        app.Restart();

        Assert.Contains("Offline", app.Screen.Show());
        Assert.DoesNotContain("Pripravljen", app.Screen.Show());
    }

    [Fact]
    public async Task J7_KitchenMarksALineReady_TheWaiterGetsAnAlert()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var api = app.Get<IApiService>();
        var id = await PendingOrderAsync(db);
        // Uploading first gives the order server IDs, and marking a line ready needs the server
        // line's ID.
        Assert.True((await app.Get<ISyncService>().SyncNarocilaAsync()).Success);
        var streznik = (await api.GetNarociloAsync((await db.GetNarociloAsync(id))!.NarociloID!.Value)).Data!;

        Assert.True((await api.PostavkaPripravljenaAsync(streznik.Postavke![0].NarociloPostavkaID)).Success);
        app.Screen.Wait(5_000);

        var alert = Assert.Single(app.Screen.Dialogs);
        Assert.Contains("Goveja juha", alert.Message);
        app.Screen.Answer("OK");
        // After the alert, the local line shows the ready status.
        Assert.Equal("Pripravljeno", (await db.GetNarociloPostavkeAsync(id)).Single().Status);
    }
}
