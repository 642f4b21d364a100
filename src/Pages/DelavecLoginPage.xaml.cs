/*
 * A worker login screen that collects a numeric PIN from on-screen buttons and checks it, first
 * against the local cache and then through the API, saving any worker the API returns into the
 * cache. A successful check stores the worker's ID and name as settings, drops the current order
 * ID, and opens either table selection or the terminal, depending on the "ObveznaMiza" setting.
 */
using Microsoft.Extensions.DependencyInjection;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

public partial class DelavecLoginPage : PosContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IApiService _apiService;
    private readonly IServiceProvider _services;
    /// <summary>
    /// Holds the raw digits, at most 6; PinBox only ever shows the same number of asterisks.
    /// </summary>
    private string _pin = "";
    /// <summary>
    /// Stops a second check from starting while one is still awaiting, since both a digit press and
    /// Potrdi_Click can start a check.
    /// </summary>
    private bool _checkingPin;

    public DelavecLoginPage(ILocalDbService localDb, IApiService apiService, IServiceProvider services)
    {
        _localDb = localDb;
        _apiService = apiService;
        _services = services;
        InitializeComponent();
        // Not awaited, so the company name and labels are filled in after the constructor has
        // returned.
        DelavecLoginWindow_Loaded();
    }

    private async void DelavecLoginWindow_Loaded()
    {
        await _localDb.InitializeAsync();
        var prijava = await _localDb.GetPrijavaAsync();
        FirmaText.Text = prijava?.NazivPodjetja ?? "Naziv firme";
        HeadingText.Text = "Prijava delavca";
        PinLabel.Text = "Vnesi PIN";
    }

    private async void NumButton_Click(object sender, EventArgs e)
    {
        if (_pin.Length >= 6) return;
        _pin += (sender as Button)?.CommandParameter?.ToString();
        PinBox.Text = new string('*', _pin.Length);
        // Checks run from 4 digits on. After a wrong "1234", _pin is kept, so pressing 5 checks
        // "12345". At 6 digits, further presses are ignored until Clear.
        if (_pin.Length >= 4)
            await PotrdiPinAsync();
    }

    private void ClearButton_Click(object sender, EventArgs e)
    {
        _pin = "";
        PinBox.Text = "";
        StatusText.Text = "";
    }

    private async void Potrdi_Click(object sender, EventArgs e)
    {
        await PotrdiPinAsync();
    }

    private async Task PotrdiPinAsync()
    {
        if (_checkingPin || string.IsNullOrWhiteSpace(_pin)) return;
        _checkingPin = true;
        StatusText.Text = "Preverjam PIN...";
        await _localDb.InitializeAsync();

        var delavec = await _localDb.GetDelavecByPinAsync(_pin);
        if (delavec == null)
        {
            var api = await _apiService.PreveriPinAsync(_pin);
            if (api.Success && api.Data != null)
            {
                var prijava = await _localDb.GetPrijavaAsync();
                // Without a stored login, RacunID becomes 0. If the API returns no PIN, the typed
                // one is stored.
                delavec = new DelavecCache
                {
                    DelavecID = api.Data.DelavecID,
                    RacunID = prijava?.RacunID ?? 0,
                    PoslovalnicaID = prijava?.PoslovalnicaID,
                    Ime = api.Data.Ime ?? "",
                    Priimek = api.Data.Priimek ?? "",
                    Vloga = api.Data.Vloga ?? "",
                    PIN = api.Data.PIN ?? _pin,
                    Aktivno = true,
                    DatumSinhronizacije = DateTime.Now
                };
                await _localDb.SaveDelavciAsync(new List<DelavecCache> { delavec });
            }
        }

        if (delavec == null)
        {
            StatusText.Text = "Napačen PIN ali delavec ni sinhroniziran.";
            // The flag is reset here so the user can retry. The wrong PIN stays in _pin.
            _checkingPin = false;
            return;
        }

        var delavecIme = $"{delavec.Ime} {delavec.Priimek}".Trim();
        await _localDb.SaveNastavitevAsync("CurrentDelavecID", delavec.DelavecID.ToString(), "Trenutni natakar");
        await _localDb.SaveNastavitevAsync("CurrentDelavecIme", delavecIme, "Trenutni natakar ime");
        // Clears the order ID so the new worker does not continue the previous worker's order.
        await _localDb.DeleteNastavitevAsync("CurrentNarociloID");
        StatusText.Text = "Prijavljen: " + delavecIme;
        _pin = "";
        PinBox.Text = "";

        // A missing setting counts as "True". A value that does not parse as a bool falls to the
        // else branch.
        if (bool.TryParse(await _localDb.GetNastavitevAsync("ObveznaMiza", "True"), out var obvezna) && obvezna)
            await Navigation.PushAsync(ActivatorUtilities.CreateInstance<IzberiMizoPage>(_services));
        else
        {
            await _localDb.DeleteNastavitevAsync("CurrentMizaID");
            await _localDb.DeleteNastavitevAsync("CurrentMizaOznaka");
            await Navigation.PushAsync(ActivatorUtilities.CreateInstance<PosTerminalPage>(_services));
        }

        // Only reset once the push has finished.
        _checkingPin = false;
    }

    private async void Nazaj_Click(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void LoadWorkers_Click(object sender, EventArgs e)
    {
        var workers = await _localDb.GetAllDelavciAsync();
        StatusText.Text = $"Delavci: {workers.Count}";
    }
}
