using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Shapes;
using LorlaNex.Services;

namespace BrileNix.Pages;

/// <summary>
/// This page picks the branch and register. The choice is stored in local settings and in _prijava,
/// the per-pair first-run syncs run, and then MenuPage opens.
/// </summary>
public sealed class PoslovalnicaBlagajnaPage : ContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IApiService _apiService;
    private readonly ISyncService _syncService;
    private readonly IServiceProvider _services;
    private readonly LorlaNex.Models.LocalCache.PrijavaInfo _prijava;
    private readonly Picker _poslovalnicaPicker = new() { Title = "Poslovalnica" };
    private readonly Picker _blagajnaPicker = new() { Title = "Blagajna" };
    private readonly Label _statusLabel = new() { TextColor = Color.FromArgb("#CBD5E1") };
    private readonly Button _continueButton = new()
    {
        Text = "✓",
        WidthRequest = 58,
        HeightRequest = 48,
        Padding = new Thickness(0),
        HorizontalOptions = LayoutOptions.End
    };
    private List<PoslovalnicaDTO> _poslovalnice = new();
    private List<BlagajnaDTO> _blagajne = new();
    private bool _loaded;

    public PoslovalnicaBlagajnaPage(ILocalDbService localDb, IApiService apiService, ISyncService syncService, IServiceProvider services, LorlaNex.Models.LocalCache.PrijavaInfo prijava)
    {
        _localDb = localDb;
        _apiService = apiService;
        _syncService = syncService;
        _services = services;
        _prijava = prijava;
        Title = "Izbira poslovalnice";
        BackgroundColor = Color.FromArgb("#F8FAFC");
        NavigationPage.SetHasNavigationBar(this, false);
        _poslovalnicaPicker.SelectedIndexChanged += async (_, _) => await PoslovalnicaChangedAsync();
        _continueButton.Clicked += async (_, _) => await ContinueAsync();

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(24, 36),
                Spacing = 14,
                Children =
                {
                    new Label { Text = "Izberi poslovalnico in blagajno", FontSize = 28, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A") },
                    new Label { Text = "Izbira se shrani in bo uporabljena pri naslednjih zagonih.", TextColor = Color.FromArgb("#475569") },
                    Card(_poslovalnicaPicker),
                    Card(_blagajnaPicker),
                    _continueButton,
                    _statusLabel
                }
            }
        };
    }

    /// <summary>
    /// The _loaded guard keeps a return from MenuPage from reloading the lists and resetting the
    /// user's choice.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        ThemeService.ApplyToPage(this, true);
        if (_loaded)
        {
            return;
        }

        _loaded = true;
        await LoadPoslovalniceAsync();
    }

    private static Border Card(View content) => new()
    {
        Stroke = Color.FromArgb("#CBD5E1"),
        StrokeThickness = 1,
        BackgroundColor = Color.FromArgb("#FFFFFF"),
        Padding = new Thickness(12, 4),
        StrokeShape = new RoundRectangle { CornerRadius = 8 },
        Content = content
    };

    private async Task LoadPoslovalniceAsync()
    {
        try
        {
            await _localDb.InitializeAsync();
            _statusLabel.Text = "Nalagam poslovalnice ...";
            ApiResponse<List<PoslovalnicaDTO>> response = await _apiService.GetPoslovalniceAsync();
            // Only active entries are kept. When the response has no data or nothing is active,
            // one placeholder with ID 1 is added, so the picker is never empty and index 0 is
            // always valid at 105.
            _poslovalnice = response.Data?.Where(x => x.Aktivno).ToList() ?? new List<PoslovalnicaDTO>();
            if (_poslovalnice.Count == 0)
            {
                _poslovalnice.Add(new PoslovalnicaDTO { PoslovalnicaID = 1, Naziv = "Privzeta poslovalnica", Aktivno = true });
            }

            _poslovalnicaPicker.ItemsSource = _poslovalnice;
            _poslovalnicaPicker.ItemDisplayBinding = new Binding(nameof(PoslovalnicaDTO.Naziv));
            string savedPoslovalnica = await _localDb.GetNastavitevAsync("SelectedPoslovalnicaID", "");
            // An empty or unparsable setting selects index 0. A saved ID that is not in the active
            // list makes FindIndex return -1, which Math.Max clamps to 0. For example, a saved "7"
            // with only branches 1 and 3 active selects branch 1.
            int index = int.TryParse(savedPoslovalnica, out int savedId)
                ? Math.Max(0, _poslovalnice.FindIndex(x => x.PoslovalnicaID == savedId))
                : 0;
            _poslovalnicaPicker.SelectedIndex = index;
            await LoadBlagajneAsync(_poslovalnice[index].PoslovalnicaID);
            _statusLabel.Text = "Izberi blagajno in nadaljuj.";
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Napaka: " + ex.Message;
        }
    }

    private async Task PoslovalnicaChangedAsync()
    {
        if (_poslovalnicaPicker.SelectedItem is PoslovalnicaDTO poslovalnica)
        {
            await LoadBlagajneAsync(poslovalnica.PoslovalnicaID);
        }
    }

    private async Task LoadBlagajneAsync(int poslovalnicaId)
    {
        ApiResponse<List<BlagajnaDTO>> response = await _apiService.GetBlagajneByPoslovalnicaAsync(poslovalnicaId);
        _blagajne = response.Data?.Where(x => x.Aktivno).ToList() ?? new List<BlagajnaDTO>();
        if (_blagajne.Count == 0)
        {
            _blagajne.Add(new BlagajnaDTO { BlagajnaID = 1, Naziv = "Privzeta blagajna", Aktivno = true });
        }

        _blagajnaPicker.ItemsSource = _blagajne;
        _blagajnaPicker.ItemDisplayBinding = new Binding(nameof(BlagajnaDTO.Naziv));
        string savedBlagajna = await _localDb.GetNastavitevAsync("SelectedBlagajnaID", "");
        // The saved register ID is one global setting, not one per branch. After the branch
        // changes it usually matches nothing, so the first register is selected.
        int index = int.TryParse(savedBlagajna, out int savedId)
            ? Math.Max(0, _blagajne.FindIndex(x => x.BlagajnaID == savedId))
            : 0;
        _blagajnaPicker.SelectedIndex = index;
    }

    private async Task ContinueAsync()
    {
        if (_poslovalnicaPicker.SelectedItem is not PoslovalnicaDTO poslovalnica || _blagajnaPicker.SelectedItem is not BlagajnaDTO blagajna)
        {
            _statusLabel.Text = "Izberi poslovalnico in blagajno.";
            return;
        }

        // The button stays disabled across all awaits, so a second tap can't save or sync twice.
        // The finally block re-enables it even after navigation or an error.
        _continueButton.IsEnabled = false;

        try
        {
            // These settings are what LoadPoslovalniceAsync and LoadBlagajneAsync read back to
            // preselect the pickers on the next start.
            await _localDb.SaveNastavitevAsync("SelectedPoslovalnicaID", poslovalnica.PoslovalnicaID.ToString(), "Privzeta poslovalnica");
            await _localDb.SaveNastavitevAsync("SelectedPoslovalnicaNaziv", poslovalnica.Naziv, "Privzeta poslovalnica naziv");
            await _localDb.SaveNastavitevAsync("SelectedBlagajnaID", blagajna.BlagajnaID.ToString(), "Privzeta blagajna");
            await _localDb.SaveNastavitevAsync("SelectedBlagajnaNaziv", blagajna.Naziv, "Privzeta blagajna naziv");

            _prijava.PoslovalnicaID = poslovalnica.PoslovalnicaID;
            _prijava.PoslovalnicaNaziv = poslovalnica.Naziv;
            _prijava.BlagajnaID = blagajna.BlagajnaID;
            _prijava.BlagajnaNaziv = blagajna.Naziv;
            await _localDb.SavePrijavaAsync(_prijava);

            // FURS settings are fetched before the POS bills. A failure in either step only shows
            // in the status label and still lets navigation to MenuPage happen. Its flag stays
            // "False", so the step is retried on the next Continue.
            await EnsureInitialFursSyncAsync(poslovalnica, blagajna);
            await EnsureInitialPosRacuniSyncAsync(poslovalnica, blagajna);

            await Navigation.PushAsync(ActivatorUtilities.CreateInstance<MenuPage>(_services, _prijava));
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Napaka: " + ex.Message;
        }
        finally
        {
            _continueButton.IsEnabled = true;
        }
    }

    private async Task EnsureInitialPosRacuniSyncAsync(PoslovalnicaDTO poslovalnica, BlagajnaDTO blagajna)
    {
        // The flag is keyed by the branch and register pair, so choosing another register triggers
        // its own first download. The flag is written as "True" only when the sync succeeds.
        string key = $"InitialPosRacuniSync_{poslovalnica.PoslovalnicaID}_{blagajna.BlagajnaID}";
        string saved = await _localDb.GetNastavitevAsync(key, "False");
        if (bool.TryParse(saved, out bool alreadySynced) && alreadySynced)
        {
            return;
        }

        try
        {
            _statusLabel.Text = "Prvi zagon: prenašam račune, postavke in plačila za blagajno ...";
            // The bill sync is scoped by RacunID and branch only; the register ID is not passed.
            SyncResult result = await _syncService.SyncAllAsync(_prijava.RacunID, poslovalnica.PoslovalnicaID);
            if (result.Success)
            {
                await _localDb.SaveNastavitevAsync(key, "True", "Prvi prenos POS računov za blagajno");
                _statusLabel.Text = $"Preneseno POS računov: {result.PosRacuniCount}";
            }
            else
            {
                _statusLabel.Text = $"Prenos računov ni uspel: {result.ErrorMessage ?? result.Message}";
            }
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Prenos računov ni uspel: " + ex.Message;
        }
    }

    private async Task EnsureInitialFursSyncAsync(PoslovalnicaDTO poslovalnica, BlagajnaDTO blagajna)
    {
        string key = $"InitialFursSync_{poslovalnica.PoslovalnicaID}_{blagajna.BlagajnaID}";
        string saved = await _localDb.GetNastavitevAsync(key, "False");
        if (bool.TryParse(saved, out bool alreadySynced) && alreadySynced)
        {
            return;
        }

        try
        {
            _statusLabel.Text = "Prvi zagon: prenašam FURS nastavitve ...";
            SyncResult result = await _syncService.SyncFiskalizacijaSlovenijaAsync(poslovalnica.PoslovalnicaID, blagajna.BlagajnaID);
            if (result.Success)
            {
                await _localDb.SaveNastavitevAsync(key, "True", "Prvi prenos FURS nastavitev");
                _statusLabel.Text = result.Message ?? "FURS nastavitve prenesene.";
            }
            else
            {
                _statusLabel.Text = "FURS prenos ni uspel: " + result.ErrorMessage;
            }
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "FURS prenos ni uspel: " + ex.Message;
        }
    }
}
