/*
 * Polls the server every four seconds for kitchen display notifications newer than the last
 * processed ID, which is kept in local settings. For each "PostavkaPripravljena" notification it
 * finds the order locally, fetching and storing it from the API when absent. It then marks
 * matching items ready, marks the order ready once every item is, and shows an alert on the main
 * thread. Nothing runs until StartAsync supplies the login info, and Stop or Dispose cancels the
 * loop.
 */
using System.Linq;
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services;

public sealed class KdsNotificationService : IDisposable
{
    private readonly IApiService _apiService;
    private readonly ILocalDbService _localDb;
    /// <summary>
    /// Belongs to the current polling loop; StartAsync replaces it and Stop disposes it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Stops checks from overlapping: a tick that arrives while a check, including its awaited
    /// alert, is still running returns at once.
    /// </summary>
    private bool _isRunning;
    private PrijavaInfo? _prijava;

    public KdsNotificationService(IApiService apiService, ILocalDbService localDb)
    {
        _apiService = apiService;
        _localDb = localDb;
    }

    public Task StartAsync(PrijavaInfo prijava)
    {
        // Stopping first means a second start cancels the earlier loop instead of leaving two
        // running.
        Stop();
        _prijava = prijava;
        _cts = new CancellationTokenSource();
        // The loop is not awaited, so the caller gets a completed task at once.
        _ = RunAsync(_cts.Token);
        return Task.CompletedTask;
    }

    public void Stop()
    {
        if (_cts == null)
        {
            return;
        }

        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
    }

    private async Task RunAsync(CancellationToken token)
    {
        // The first check runs immediately, then once per tick until the token is cancelled.
        await CheckAsync(token);

        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(4));
        while (!token.IsCancellationRequested && await timer.WaitForNextTickAsync(token))
        {
            await CheckAsync(token);
        }
    }

    private async Task CheckAsync(CancellationToken token)
    {
        if (_isRunning || _prijava == null || token.IsCancellationRequested)
        {
            return;
        }

        _isRunning = true;
        try
        {
            var lastIdText = await _localDb.GetNastavitevAsync("KdsObvestilaLastId", "0");
            // A missing or unparsable value leaves lastId at 0, so the server is asked from the
            // beginning.
            int.TryParse(lastIdText, out var lastId);

            var response = await _apiService.GetKdsObvestilaAsync(lastId, _prijava.PoslovalnicaID, _prijava.BlagajnaID);
            if (!response.Success || response.Data == null || response.Data.Count == 0)
            {
                return;
            }

            // Notifications are applied in ascending ID order and the ID is saved after each one.
            // If one throws, the catch below skips saving the rest, and the next poll resumes
            // right after the last applied notification.
            foreach (var obvestilo in response.Data.OrderBy(x => x.ObvestiloID))
            {
                await ApplyAsync(obvestilo);
                lastId = Math.Max(lastId, obvestilo.ObvestiloID);
                await _localDb.SaveNastavitevAsync("KdsObvestilaLastId", lastId.ToString(), "Zadnje prebrano KDS obvestilo");
            }
        }
        catch
        {
            // KDS je dodatni prometni monitor. Če povezava traja dlje, POS ostane uporaben.
        }
        finally
        {
            _isRunning = false;
        }
    }

    private async Task ApplyAsync(KdsObvestiloDTO obvestilo)
    {
        // Other types change nothing here, but the caller still records their ID.
        if (!string.Equals(obvestilo.Tip, "PostavkaPripravljena", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var localNarocilo = await _localDb.GetNarociloByApiIdAsync(obvestilo.NarociloID);
        if (localNarocilo == null)
        {
            localNarocilo = await PullNarociloAsync(obvestilo.NarociloID);
        }

        if (localNarocilo == null)
        {
            return;
        }

        var postavke = await _localDb.GetNarociloPostavkeAsync(localNarocilo.LocalID);
        var changed = false;
        foreach (var postavka in FindMatchingPostavke(postavke, obvestilo))
        {
            if (postavka.Status == "Pripravljeno")
            {
                continue;
            }

            postavka.Status = "Pripravljeno";
            changed = true;
        }

        if (changed)
        {
            await _localDb.SaveNarociloPostavkeAsync(localNarocilo.LocalID, postavke);
            // The order status changes only when this notification changed an item and every item
            // is now ready; an empty item list never marks the order.
            if (postavke.Count > 0 && postavke.All(p => p.Status == "Pripravljeno"))
            {
                await _localDb.UpdateNarociloStatusAsync(localNarocilo.LocalID, "Pripravljeno");
            }
        }

        // The alert is awaited on the main thread, so this check and any later ticks wait until
        // the user closes it.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var title = string.IsNullOrWhiteSpace(obvestilo.Naslov) ? "KDS" : obvestilo.Naslov;
            var message = string.IsNullOrWhiteSpace(obvestilo.Sporocilo)
                ? $"{obvestilo.ArtikelNaziv} je pripravljeno."
                : obvestilo.Sporocilo;

            if (Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            }
        });
    }

    /// <summary>
    /// An exact item ID match wins and may return several items or ones already ready. Otherwise
    /// the first not-yet-ready item with the same article ID is taken, so two notifications for two
    /// open items of one article mark one item each.
    /// </summary>
    private static IEnumerable<NarociloPostavkaLokalno> FindMatchingPostavke(List<NarociloPostavkaLokalno> postavke, KdsObvestiloDTO obvestilo)
    {
        if (obvestilo.NarociloPostavkaID.HasValue)
        {
            var exact = postavke.Where(p => p.NarociloPostavkaID == obvestilo.NarociloPostavkaID.Value).ToList();
            if (exact.Count > 0)
            {
                return exact;
            }
        }

        if (obvestilo.ArtikelID.HasValue)
        {
            var byArtikel = postavke
                .Where(p => p.ArtikelID == obvestilo.ArtikelID.Value && p.Status != "Pripravljeno")
                .Take(1)
                .ToList();
            if (byArtikel.Count > 0)
            {
                return byArtikel;
            }
        }

        return Enumerable.Empty<NarociloPostavkaLokalno>();
    }

    private async Task<NarociloLokalno?> PullNarociloAsync(int narociloId)
    {
        if (_prijava == null)
        {
            return null;
        }

        var response = await _apiService.GetNarociloAsync(narociloId);
        if (!response.Success || response.Data == null)
        {
            return null;
        }

        var dto = response.Data;

        // Missing response fields fall back to the login values, then 0, and missing statuses fall
        // back to "Novo"; RacunID always comes from the login. JeSinhronizirano is set because the
        // data came from the server.
        var narociloLocal = new NarociloLokalno
        {
            NarociloID = dto.NarociloID,
            RacunID = _prijava.RacunID,
            PoslovalnicaID = dto.PoslovalnicaID ?? _prijava.PoslovalnicaID ?? 0,
            BlagajnaID = dto.BlagajnaID ?? _prijava.BlagajnaID ?? 0,
            StevilkaNarocila = dto.StevilkaNarocila,
            Status = dto.Status ?? "Novo",
            TipNarocila = dto.TipNarocila ?? "Lokal",
            MizaOznaka = dto.OznakaMize,
            DatumKreiranja = dto.DatumKreiranja ?? DateTime.Now,
            JeSinhronizirano = true
        };

        var localId = await _localDb.SaveNarociloAsync(narociloLocal);
        if (dto.Postavke != null)
        {
            var postavke = dto.Postavke.Select(p => new NarociloPostavkaLokalno
            {
                NarociloPostavkaID = p.NarociloPostavkaID,
                ArtikelID = p.ArtikelID,
                ArtikelNaziv = p.ArtikelNaziv,
                Kolicina = p.Kolicina,
                Status = p.Status ?? "Novo",
                ProizvodnoMestoID = p.ProizvodnoMestoID,
                Opomba = p.Opomba,
                JePredjed = p.JePredjed
            }).ToList();

            await _localDb.SaveNarociloPostavkeAsync(localId, postavke);
        }

        // Re-read by the new local ID, so the caller gets the stored record with its LocalID
        // instead of the object built here.
        return await _localDb.GetNarociloAsync(localId);
    }

    public void Dispose()
    {
        Stop();
    }
}
